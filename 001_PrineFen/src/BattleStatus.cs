/*
 * Tracks one combatant's hp and mp, the damage totals piled up per slot, and a list of altered
 * states, each with a fill level. A state whose fill is 4 counts as active. The methods in this
 * class that change the state list (AddState, RemoveState, ClearStates, ApplyDamage) call
 * RefreshActiveStates afterwards, so activeStates follows alteredStates. DetermineDamage rolls an
 * incoming Damage's state changes before ApplyDamage adds them. Save and Restore snapshot hp and
 * mp.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;
using ValsaRel;

namespace PrineFen
{
	public class BattleStatus : GameComponent
	{
		// Hp & Mp
		public int hp, mp;
		/// <summary>
		/// Snapshot written by Save and read back by Restore.
		/// </summary>
		public int savedHp, savedMp;
		// Damage
		public int currentHpDamage;
		/// <summary>
		/// These totals grow with each ApplyDamage call, and no code here resets them.
		/// </summary>
		public int currentMpDamage;
		public int currentWeaponDamage;
		public int currentShieldDamage;
		public int currentArmorDamage;
		public int currentHelmetDamage;
		// States
		public List<State> alteredStates;
		/// <summary>
		/// Holds only the states whose fill equals 4, rebuilt from alteredStates by
		/// RefreshActiveStates.
		/// </summary>
		List<State> activeStates;

		//----------------
		// Construct
		//----------------
		public BattleStatus(Game game)
			: base(game)
		{
			alteredStates = new List<State>();
			activeStates = new List<State>();
		}

		public BattleStatus(Game game, BattleStatusSavedata data)
			: base(game)
		{
			hp = data.hp;
			mp = data.mp;
			alteredStates = new List<State>();
			// The fill and turn arrays are read with the same index, so each needs at least as
			// many entries as alteredStatesIds.
			for (int i = 0; i < data.alteredStatesIds.Length; ++i)
			{
				State state = new State(game, ((Hartacon)game).db.StateData(data.alteredStatesIds[i]));
				state.Initialize();
				// Written after Initialize, so the saved fill and turns are the last values set.
				state.fill = data.alteredStatesFills[i];
				state.turns = data.alteredStatesTurns[i];
				alteredStates.Add(state);
			}
			activeStates = new List<State>();
			// Loaded states already at fill 4 show up in the active list at once.
			RefreshActiveStates();
		}

		//----------------
		// State Methods
		//----------------
		public State GetState(int id)
		{
			foreach (State state in alteredStates)
				if (state.id == id)
					return state;
			return null;
		}

		public int GetStateFill(int id)
		{
			foreach (State state in alteredStates)
				if (state.id == id)
					return state.fill;
			return 0;
		}

		public List<State> GetActiveStates()
		{
			return activeStates;
		}

		public State GetActiveState(int id)
		{
			// Scans alteredStates rather than activeStates, so it sees a fill of 4 even before a
			// refresh.
			foreach (State state in alteredStates)
				if (state.fill == 4 && 
					state.id == id)
					return state;
			return null;
		}

		public bool IsStateActive(int id)
		{
			foreach (State state in alteredStates)
				if (state.id == id && 
					state.fill == 4)
					return true;
			return false;
		}

		//----------------
		// Status Methods
		//----------------
		public void RemoveState(State state)
		{
			alteredStates.Remove(state);
			RefreshActiveStates();
		}
		
		public void AddState(State state)
		{
			alteredStates.Add(state);
			RefreshActiveStates();
		}

		public void ClearStates()
		{
			alteredStates.Clear();
			RefreshActiveStates();
		}

		public void RefreshActiveStates()
		{
			// Clearing first keeps removed states and earlier entries from lingering in the list.
			activeStates.Clear();
			foreach (State state in alteredStates)
				if (state.fill == 4)
					activeStates.Add(state);
		}

		//----------------
		// Save
		//----------------
		public void Save()
		{
			savedHp = hp;
			savedMp = mp;
		}

		//----------------
		// Restore
		//----------------
		public void Restore()
		{
			hp = savedHp;
			mp = savedMp;
		}

		//----------------
		// Determine Damage
		//----------------
		public void DetermineDamage(Game game, Damage damage, HTRandom rng)
		{
			for (int i = 0; i < damage.inflictedStates.Count; ++i)
			{
				StateChange state = damage.inflictedStates[i];
				// The chance grows 25 points per fill point: with fill 2 the roll must be below
				// 50.
				if (rng.Next(100) < (25 * state.fill))
				{
					state.fill = 4;
					// Storing the entry back by index keeps the raised fill in the list if
					// StateChange is a value type.
					damage.inflictedStates[i] = state;
				}
			}
		}

		//----------------
		// Apply Next Damage
		//----------------
		public void ApplyDamage(Game game, Damage damage, HTRandom rng)
		{
			currentHpDamage += damage.HpDamage;
			currentMpDamage += damage.MpDamage;
			currentWeaponDamage += damage.WeaponDamage;
			currentArmorDamage += damage.ArmorDamage;
			currentShieldDamage += damage.ShieldDamage;
			currentHelmetDamage += damage.HelmetDamage;
			foreach (StateChange state in damage.curedStates)
			{
				// A cured state not present gives null, and List.Remove(null) just returns false.
				State s = GetState(state.id);
				alteredStates.Remove(s);
			}
			foreach (StateChange state in damage.inflictedStates)
			{
				State s = GetState(state.id);
				if (s == null)
				{
					s = new State(game, ((Hartacon)game).db.StateData(state.id));
					s.Initialize();
					alteredStates.Add(s);
				}
				// Fill adds up and is capped at 4: an existing 3 plus an incoming 2 gives 4, and
				// reaching 4 resets turns to 0.
				s.fill = Math.Min(4, s.fill + state.fill);
				if (s.fill == 4)
					s.turns = 0;
			}
			RefreshActiveStates();
		}
	}
}
