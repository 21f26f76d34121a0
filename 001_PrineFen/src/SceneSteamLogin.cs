/*
 * Logs in to the game server. On init it resets the session, sends a Steam login with the player's
 * id and username, and shows a waiting message. Each update first checks for a B press, which
 * sends a leave message and closes the session. It then handles one server message: a challenge
 * gets a reply built from its time, its salt and the stored password; a login result either sets
 * LOGGED_IN and sends player info, or closes the session; an error counts as a failure. Each of
 * these outcomes reports to parent.LoginResult and exits.
 */
using BelveVik;
using Microsoft.Xna.Framework;

namespace PrineFen
{
	//---------------
	// Steam Login
	//---------------
	// Logs the player in with a Steam ID.
	class SceneSteamLogin : SceneBase
	{
		Phase phase;
		WindowMessage loginMessageWindow;
		string password;
		SceneBase parent;

		public SceneSteamLogin(Game game, SceneBase parent)
			: base(game)
		{
			this.parent = parent;
			title = "Login";
			// Passed into the challenge reply in CheckServerMessage.
			this.password = "LOGIN_SECRET_PLACEHOLDER";
		}

		//---------------
		// Init
		//---------------
		public override void Initialize()
		{
			base.Initialize();
			// Starts with one empty line; StartPhaseAuthentication sets the real text.
			loginMessageWindow = new WindowMessage(Game, 0, 0, 300, 30, new System.Collections.Generic.List<string> { "" });
			loginMessageWindow.Initialize();
			loginMessageWindow.Center();
			Windows.Add(loginMessageWindow);
			StartPhaseAuthentication();
		}

		//---------------
		// Check Server
		//---------------
		void CheckServerMessage()
		{
			int time = 0;
			byte[] salt = null;
			NetMessage message, login;
			bool registered;
			ulong userId;
			Hartacon hgame = (Hartacon)Game;
			// At most one message is handled per frame.
			NetMessage msg = hgame.session.GetMessage();
			if (msg != null && msg.Length > 0)
			{
				// The first Int32 gives the message type; types not listed are ignored.
				switch ((MessageType)msg.ReadInt32())
				{
					case MessageType.CHALLENGE:
						// The challenge also sets the session id used from here on.
						Protocol.ReadChallengeLogin(out hgame.session.id, out time, out salt, msg);
						login = Protocol.WriteSteamChallengeReply(time, salt, this.password, hgame.session.NewMessage());
						hgame.session.SendMessage(login);
						break;

					case MessageType.LOGIN_RESULT:
						Protocol.ReadLoginResult(out registered, out userId, msg);
						if (registered)
						{
							HideOverlay();
							loginMessageWindow.Hide();
							// The session is marked logged in before the player info with the game
							// version is sent.
							hgame.session.state = SessionState.LOGGED_IN;
							message = Protocol.WritePlayerInfo(hgame.version, hgame.session.NewMessage());
							hgame.session.SendMessage(message);
							parent.LoginResult(true);
							Exit();
						}
						else
						{
							// A rejected login closes the session, while the ERR branch leaves it
							// open.
							hgame.session.Close();
							HideOverlay();
							loginMessageWindow.Hide();
							parent.LoginResult(false);
							Exit();
						}
						break;

					case MessageType.ERR:
						string error;
						Protocol.ReadErrorMessage(out error, msg);
						loginMessageWindow.Hide();
						HideOverlay();
						parent.LoginResult(false);
						Exit();
						break;
				}
			}
		}

		//---------------
		// Update
		//---------------
		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);
			UpdatePhaseAuthentication();
			CheckServerMessage();
		}

		//---------------
		// Phase Authentication
		//---------------
		void StartPhaseAuthentication()
		{
			phase = Phase.Authentication;
			Hartacon hgame = (Hartacon)Game;
			// Resets the session before the login message is built on it.
			hgame.session.Reset();
			NetMessage message = Protocol.WriteSteamLogin(
				hgame.player.Id, hgame.player.Username, hgame.session.NewMessage());
			// Marked HANDSHAKE before sending, so the session is in that state while the challenge
			// is awaited.
			hgame.session.state = SessionState.HANDSHAKE;
			hgame.session.SendMessage(message);
			Overlay(OverlayZ);
			loginMessageWindow.Text = new System.Collections.Generic.List<string>() { "Waiting for server..." };
			loginMessageWindow.Show();
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Quit", Command.B));
		}

		void UpdatePhaseAuthentication()
		{
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Logout();
				HideOverlay();
				loginMessageWindow.Hide();
				parent.LoginResult(false);
				Exit();
			}
		}

		//---------------
		// Logout
		//---------------
		void Logout()
		{
			Hartacon hgame = (Hartacon)Game;
			NetMessage message = Protocol.WriteLeave(hgame.session.NewMessage());
			hgame.session.SendMessage(message);
			// The leave message is sent before the session closes.
			hgame.session.Close();
		}

		//---------------
		// Exit
		//---------------
		public override void Exit()
		{
			base.Exit();
		}

		//---------------
		// Phase Enumerator
		//---------------
		enum Phase
		{
			Authentication
		};
	}
}
