/*
 * Builds and holds the game's catalogue of content: it loads music, sounds, icons, XML-defined
 * game data, tilesets, recruits, maps and achievements, then answers id-based lookups and random
 * or shop equipment queries. LoadContent starts LoadDatabase on a new thread, and that thread
 * reports progress through the status, musicLoaded and dbLoaded fields of the game cast to
 * Hartacon. Many loads throw away their result because ContentManager caches each asset by name,
 * so later loads of the same name reuse the instance loaded here. LoadPreviews and LoadPlayers
 * work on the loaded maps and so belong after loading; the lookup methods scan their lists
 * linearly and return null when nothing matches.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using IsoMapEditor.Classes;
using BelveVik;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Owns every loaded data list, the ContentManager those lists came from and the cache of map
	/// preview textures. Because it is a GameComponent, Game points back to the running game, which
	/// every status update casts to Hartacon.
	/// </summary>
	public class Database : GameComponent
	{
		/// <summary>
		/// Replaced as a whole by the list loaded from XML, so references taken before loading
		/// finishes point at the empty list built in the constructor.
		/// </summary>
		public List<ElementData> elements;
		public List<StateData> states;
		public List<AnimationData> statesAnimations;
		public List<WeaponData> weapons;
		public List<ProtectionData> protections;
		public List<SkillData> skills;
		public List<AnimationData> skillAnimations;		
		
		/// <summary>
		/// Private lists, reached only through the lookup methods below, such as SequenceData(id)
		/// and CharacterClassData(id).
		/// </summary>
		List<SequenceData> sequences;
		List<ProjectileData> projectiles;
		List<DestructibleData> destructibles;
		List< CharacterClassData> classes;
		List<CampaignData> campaigns;
		List<LocationData> locations;
		public List<StageData> dungeonStages;
		
		public List<TilesetData> tilesets;
		public List<AchievementData> achievements;
		public List<GameMap> maps;
		/// <summary>
		/// Map preview textures keyed by map id. Key -1 is filled during loading and the other keys
		/// are filled by LoadPreviews through AddMapPreview.
		/// </summary>
		Dictionary<int,Texture2D> mapPreviews;
		
		/// <summary>
		/// Holds 108 characters generated from a fixed seed during loading, sorted with
		/// Character.SortByLevel.
		/// </summary>
		public List<Character> recruits;
		
		/// <summary>
		/// Index lists of icons filled by LoadDatabase; both stay null until it reaches the icon
		/// step.
		/// </summary>
		public List<List<Texture2D>> stateDmgIcons,
			equipDmgIcons;
		
		/// <summary>
		/// Name pools stored as plain public lists; nothing else in this class reads them.
		/// </summary>
		public List<string> maleNames = new List<string>()
		{
			"Abel",
			"Abelard",
			"Abraham",
			"Addison",
			"Alaire",
			"Albin",
			"Aldebrand",
			"Aldous",
			"Aleyn",
			"Alistair",
			"Ancelot",
			"Anselm",
			"Aran",
			"Arnald",
			"Arnott",
			"Arthur",
			"Augustine",
			"Aylmer",
			"Baderon",
			"Baldric",
			"Bardolf",
			"Bartholomew",
			"Bayard",
			"Belmont",
			"Benedict",
			"Beneger",
			"Bernard",
			"Berndan",
			"Bertram",
			"Bertrand",
			"Blackburn",
			"Blavier",
			"Bouchard",
			"Boyle",
			"Bran",
			"Brice",
			"Brien",
			"Bruce",
			"Bryce",
			"Cain",
			"Cameron",
			"Caplan",
			"Carmine",
			"Caspar",
			"Ceadda",
			"Chamberlain",
			"Charlys",
			"Chartain",
			"Claudien",
			"Clifton",
			"Clive",
			"Cole",
			"Colson",
			"Conphas",
			"Cornell",
			"Coster",
			"Cutbert",
			"Cuthbert",
			"Cyriac",
			"Daccuracybert",
			"Dalmas",
			"Danyell",
			"Dauid",
			"Davyd",
			"Dawson",
			"Deitrich",
			"Denston",
			"Derwin",
			"Deryk",
			"Donner",
			"Drake",
			"Drew",
			"Drystan",
			"Eadbert",
			"Ealdwine",
			"Edmund",
			"Edwyn",
			"Eldred",
			"Eleazar",
			"Emanuel",
			"Emerick",
			"Erasmus",
			"Erik",
			"Esmond",
			"Esmour",
			"Esperaunce",
			"Etgar",
			"Ethelbert",
			"Ethelred",
			"Eustace",
			"Fawkes",
			"Fiebras",
			"Flambard",
			"Folke",
			"Foxe",
			"Francis",
			"Frederick",
			"Frederyk",
			"Fulke",
			"Galfrid",
			"Ganelon",
			"Gared",
			"Gauwyn",
			"Gembert",
			"Geoffrey",
			"Gerald",
			"Gerbold",
			"Gerhardt",
			"Gerland",
			"Goddard",
			"Godebert",
			"Godfrey",
			"Gregory",
			"Grimbald",
			"Gryffen",
			"Guston",
			"Gwayne",
			"Gylbart",
			"Gyles",
			"Habreham",
			"Hadrian",
			"Haccuracyirich",
			"Halstein",
			"Hamon",
			"Heinlein",
			"Hewrey",
			"Humphrey",
			"Ingham",
			"Ingram",
			"Isleton",
			"Ivan",
			"Jakys",
			"Jeger",
			"Jenlyns",
			"Johannes",
			"Jonathas",
			"Joseph",
			"Josias",
			"Joyce",
			"Kain",
			"Kennard",
			"Kenrick",
			"Kerrich",
			"Khellus",
			"Kimball",
			"Kinnison",
			"Kurtz",
			"Ladislas",
			"Lambert",
			"Lars",
			"Laurence",
			"Laurentius",
			"Leavold",
			"Lefwyne",
			"Lennard",
			"Leopold",
			"Littlejohn",
			"Lloyd",
			"Lodwicke",
			"Lowell",
			"Madison",
			"Mainfroi",
			"Mansel",
			"Mathye",
			"Morgant",
			"Morys",
			"Myles",
			"Nathaniel",
			"Navarre",
			"Neale",
			"Noes",
			"Norman",
			"Olyver",
			"Orrick",
			"Orwen",
			"Osric",
			"Oswyn",
			"Owyne",
			"Parnell",
			"Patrick",
			"Paul",
			"Percival",
			"Peter",
			"Philippe",
			"Piers",
			"Powle",
			"Radcliffe",
			"Radolf",
			"Raffe",
			"Randall",
			"Randwulf",
			"Rauffe",
			"Raulin",
			"Redwald",
			"Reeve",
			"Reginald",
			"Reinholdt",
			"Reynard",
			"Reyner",
			"Reynfred",
			"Ricard",
			"Richarde",
			"Rickeman",
			"Ridel",
			"Robert",
			"Robyn",
			"Roger",
			"Rolfe",
			"Ronald",
			"Roundelph",
			"Rowland",
			"Samson",
			"Sandre",
			"Sevrin",
			"Sighard",
			"Sigurdh",
			"Simond",
			"Singleton",
			"Solyeuse",
			"Spenser",
			"Stewart",
			"Swift",
			"Symon",
			"Symond",
			"Taran",
			"Taylor",
			"Templeton",
			"Theodore",
			"Thomas",
			"Thrydwulf",
			"Timothy",
			"Tristan",
			"Turstin",
			"Ulric",
			"Valentyne",
			"Vannes",
			"Victor",
			"Voyce",
			"Vyncent",
			"Wadard",
			"Walter",
			"Warin",
			"Wauter",
			"Werner",
			"Wilfrid",
			"Wilham",
			"Willielmus",
			"Wineburg",
			"Wolfstan",
			"Wymon",
			"Wymond",
			"Wystan",
			"Ywain",
			"Zacheus",
			"Zell",
			"Zerig"
		};
		
		public List<string> femaleNames = new List<string>()
		{
			"Adela",
			"Adelaide",
			"Admiranda",
			"Aeditha",
			"Aelina",
			"Agnys",
			"Alainne",
			"Alianore",
			"Alison",
			"Alyne",
			"Alys",
			"Amelia",
			"Amice",
			"Amphelice",
			"Angelet",
			"Anna",
			"Annabel",
			"Anne",
			"Anthoinette",
			"Anys",
			"Arabella",
			"Arlette",
			"Atilda",
			"Aubrey",
			"Audrye",
			"Ava",
			"Avelin",
			"Avelyn",
			"Averil",
			"Ayleth",
			"Baterich",
			"Bathsua",
			"Beatrix",
			"Bellinda",
			"Bertana",
			"Berte",
			"Bess",
			"Brangwine",
			"Braya",
			"Brunhild",
			"Bryde",
			"Caesaria",
			"Carmen",
			"Casandra",
			"Cecilia",
			"Cecily",
			"Celeste",
			"Celestine",
			"Celestria",
			"Cenota",
			"Charmaine",
			"Chloe",
			"Christabel",
			"Cicely",
			"Clarimond",
			"Claudia",
			"Clemence",
			"Collys",
			"Concessa",
			"Constance",
			"Cornelia",
			"Crestian",
			"Cristiana",
			"Cwengyth",
			"Cyndra",
			"Cynewyn",
			"Damaris",
			"Dametta",
			"Decima",
			"Deloys",
			"Denys",
			"Diamanda",
			"Dionisia",
			"Dominy",
			"Dorcas",
			"Dorothe",
			"Durilda",
			"Dyana",
			"Edelinne",
			"Edithe",
			"Eilonwy",
			"Elaisse",
			"Ele",
			"Eleanor",
			"Elewys",
			"Ellerete",
			"Ellie",
			"Elsebee",
			"Elyn",
			"Elynor",
			"Elyzabeth",
			"Emblyn",
			"Emeline",
			"Emeny",
			"Emeria",
			"Emery",
			"Emilie",
			"Emlinie",
			"Emmet",
			"Eschina",
			"Eschiva",
			"Esdeline",
			"Esmenet",
			"Estienne",
			"Estrild",
			"Ethelia",
			"Eugenia",
			"Eustacia",
			"Eva",
			"Evelyn",
			"Felice",
			"Florens",
			"Frances",
			"Francisca",
			"Frideswide",
			"Fridgia",
			"Gaynor",
			"Germainne",
			"Gethrude",
			"Gillian",
			"Giselle",
			"Glenda",
			"Gloriana",
			"Guinevere",
			"Gylda",
			"Helena",
			"Helenor",
			"Helvynya",
			"Hester",
			"Hilda",
			"Hildegard",
			"Hilith",
			"Imedia",
			"Isabella",
			"Isemeine",
			"Ismay",
			"Ismenia",
			"Isolde",
			"Jaane",
			"Jacquette",
			"Jeanne",
			"Jellion",
			"Jemime",
			"Jenet",
			"Jenyfer",
			"Jessamine",
			"Jillian",
			"Jocea",
			"Jocelyn",
			"Joleicia",
			"Jolline",
			"Josephine",
			"Josian",
			"Josiane",
			"Joyse",
			"Judithe",
			"Judye",
			"Juliana",
			"Julyan",
			"June",
			"Justina",
			"Katelyn",
			"Kath",
			"Katherine",
			"Katrine",
			"Kinborow",
			"Latisha",
			"Lauda",
			"Leofwen",
			"Leofwynn",
			"Letita",
			"Lettice",
			"Linette",
			"Linyeve",
			"Lora",
			"Maddeline",
			"Maerwynn",
			"Maisenta",
			"Malin",
			"Margarete",
			"Margeria",
			"Margry",
			"Maria",
			"Maronne",
			"Marsilia",
			"Martine",
			"Mathild",
			"Melodie",
			"Melusine",
			"Meredithe",
			"Merewyn",
			"Merilda",
			"Meryell",
			"Millicent",
			"Minerva",
			"Mirabelle",
			"Morgayne",
			"Muriel",
			"Murienne",
			"Mydrede",
			"Nesta",
			"Nicholina",
			"Nicia",
			"Nicolaa",
			"Olyffe",
			"Ophellia",
			"Ottilia",
			"Paige",
			"Parnella",
			"Pelinne",
			"Penelope",
			"Petronilla",
			"Placencia",
			"Prudence",
			"Pulmia",
			"Purnell",
			"Rebeccah",
			"Rianna",
			"Richenda",
			"Rosa",
			"Rosalind",
			"Rosamund",
			"Rose",
			"Roysia",
			"Rychyld",
			"Samantha",
			"Sanche",
			"Sarra",
			"Scarlet",
			"Selphina",
			"Sence",
			"Serendipity",
			"Somerhild",
			"Sreda",
			"Sybell",
			"Sylphie",
			"Syndony",
			"Sysley",
			"Systeleley",
			"Tansa",
			"Temperance",
			"Theda",
			"Theresa",
			"Thomasine",
			"Thomasyn",
			"Thora",
			"Tiphina",
			"Tristana",
			"Ursula",
			"Vrsela",
			"Wenyld",
			"Willmott",
			"Wulfhilda",
			"Wynefreede",
			"Yedythe",
			"Ysabel",
			"Ysmeina"
		};
		
		/// <summary>
		/// Party name pool, also public and not read by this class.
		/// </summary>
		public List<string> partyNames = new List<string>()
		{
			"Sky Pirates",
			"Power Unity",
			"Golden Guys",
			"Rising Sun",
			"Supernova",
			"Elders",
			"Never Allies",
			"Argonauts",
			"Cold Fusion",
			"Mac Dudes",
			"Speed Kings",
			"Judges",
			"Tricksters",
			"Airstrike",
			"Loose Cannons",
			"Kiss of Death"
		};
		
		/// <summary>
		/// Created empty at construction and filled only by the music step of LoadDatabase.
		/// </summary>
		public List<Song> menuSongs = new List<Song>();
		/// <summary>
		/// Outer index 0, 1 and 2 hold the songs from the Forest, Desert and Dungeon battle music
		/// folders, in that order.
		/// </summary>
		public List<List<Song>> battleSongs = new List<List<Song>>();
		public List<Song> battleInterludeSongs = new List<Song>();
		public List<Song> menuInterludeSongs = new List<Song>();
		public Song resultsSong;
		/// <summary>
		/// Loaded from "XML/Projects/hartacon". Its maps list supplies the built-in maps, the ids
		/// below 500 that MapData(id) resolves.
		/// </summary>
		public ProjectData project;
		/// <summary>
		/// Maps with ids of 500 or more. This class never adds to this list; it only reads,
		/// replaces or removes entries.
		/// </summary>
		public List<MapData> customMaps = new List<MapData>();
		
		/// <summary>
		/// Creates an empty list for most catalogues, so lookups made before loading return null
		/// rather than throwing. statesAnimations, maps and the icon lists are not created here and
		/// stay null until LoadDatabase assigns them.
		/// </summary>
		public Database ( Game game ) : base(game)
		{
			elements = new List<ElementData>();
			weapons = new List<WeaponData>();
			protections = new List<ProtectionData>();
			skills = new List<SkillData>();
			skillAnimations = new List<AnimationData>();
			sequences = new List<SequenceData>();
			projectiles = new List<ProjectileData>();
			
			destructibles = new List<DestructibleData>();
			states = new List<StateData>();
			classes = new List<CharacterClassData>();
			campaigns = new List<CampaignData>();
			locations = new List<LocationData>();
			dungeonStages = new List<StageData>();
			
			tilesets = new List<TilesetData>();
			achievements = new List<AchievementData>();
			mapPreviews = new Dictionary<int, Texture2D>();
			
			recruits = new List<Character>();
		}
		
		/// <summary>
		/// Set by LoadContent before the loading thread starts, and used by every Load call in this
		/// class afterwards.
		/// </summary>
		public ContentManager content;
		
		/// <summary>
		/// Stores the content manager, then runs LoadDatabase on a new thread and returns at once.
		/// Callers find out when loading has finished by watching the game's musicLoaded and
		/// dbLoaded flags.
		/// </summary>
		public void LoadContent ( ContentManager _content )
		{
			content = _content;
			// The assignment to content comes first, so the thread never sees a null manager.
			System.Threading.Thread thread = new System.Threading.Thread (new System.Threading.ThreadStart (LoadDatabase));
			thread.Start();
		}
		
		/// <summary>
		/// A 2048 by 1536 render target, created again on each LoadPreviews call and shared by
		/// every map drawn in that call.
		/// </summary>
		private RenderTarget2D preview;
		
		/// <summary>
		/// Loads in a fixed order because later steps rely on earlier ones: recruits need classes,
		/// maps need the project and the tilesets, and ContentPreload reads skillAnimations. Every
		/// step runs inside one try block, so the first exception skips everything after it and
		/// leaves dbLoaded false.
		/// </summary>
		private void LoadDatabase ()
		{
			try
			{
				( (Hartacon)Game ).status = "Loading Music...";
				// The three inner lists are added before the folder loops, because those loops
				// index battleSongs[0], [1] and [2] directly.
				battleSongs.Add (new List<Song>());
				battleSongs.Add (new List<Song>());
				battleSongs.Add (new List<Song>());
				{
					// The song list comes from the files actually on disk under the content root,
					// so adding or removing a file changes the playlist without any code change.
					string[] files = 
						Directory.GetFiles (content.RootDirectory + "/" +
						                    "Resources/Music/Battle/Forest");
					foreach (string file_path in files)
					{
						FileInfo file_info = new FileInfo (file_path);
						// Strips the extension, because asset names are given without one. For
						// example, a file named "Theme.xnb" loads as ".../Forest/Theme".
						Song song = content.Load<Song> ("Resources/Music/Battle/Forest/" +
						                                file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
						battleSongs [0].Add (song);
					}
					
					string[] files_2 = 
						Directory.GetFiles (content.RootDirectory + "/" +
						                    "Resources/Music/Battle/Desert");
					foreach (string file_path in files_2)
					{
						FileInfo file_info = new FileInfo (file_path);
						Song song = content.Load<Song> ("Resources/Music/Battle/Desert/" +
						                                file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
						battleSongs [1].Add (song);
					}
					
					string[] files_3 = 
						Directory.GetFiles (content.RootDirectory + "/" +
						                    "Resources/Music/Battle/Dungeon");
					foreach (string file_path in files_3)
					{
						FileInfo file_info = new FileInfo (file_path);
						Song song = content.Load<Song> ("Resources/Music/Battle/Dungeon/" +
						                                file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
						battleSongs [2].Add (song);
					}
					
					string[] files_9 = 
						Directory.GetFiles (content.RootDirectory + "/" +
						                    "Resources/Music/Battle/Interlude");
					foreach (string file_path in files_9)
					{
						FileInfo file_info = new FileInfo (file_path);
						Song song = content.Load<Song> ("Resources/Music/Battle/Interlude/" +
						                                file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
						battleInterludeSongs.Add (song);
					}
					
					string[] files_4 = 
						Directory.GetFiles (content.RootDirectory + "/" +
						                    "Resources/Music/Menu");
					foreach (string file_path in files_4)
					{
						FileInfo file_info = new FileInfo (file_path);
						Song song = content.Load<Song> ("Resources/Music/Menu/" +
						                                file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
						menuSongs.Add (song);
					}
					
					string[] files_5 = 
						Directory.GetFiles (content.RootDirectory + "/" +
						                    "Resources/Music/Interlude");
					foreach (string file_path in files_5)
					{
						FileInfo file_info = new FileInfo (file_path);
						Song song = content.Load<Song> ("Resources/Music/Interlude/" +
						                                file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
						menuInterludeSongs.Add (song);
					}
					
					// The results song is a single fixed asset. If it is missing, loading stops
					// here and musicLoaded is never set.
					resultsSong = content.Load<Song> ("Resources/Music/Results");
				}
				( (Hartacon)Game ).musicLoaded = true;
			
				( (Hartacon)Game ).status = "Loading...";
				// The project has to load early because the map step near the end reads
				// project.maps through the game's db field.
				project = content.Load<ProjectData> ("XML/Projects/hartacon");
				// Preview for map id -1, loaded from a picture rather than rendered by
				// LoadPreviews.
				mapPreviews.Add (-1,content.Load <Texture2D>("Resources/Pictures/Maps/-1"));
			
				( (Hartacon)Game ).status = "Loading Sounds...";
				// These sounds are loaded only so the content cache holds them; the returned
				// effects are discarded.
				content.Load <SoundEffect>("Resources/Sounds/Select");
				content.Load <SoundEffect>("Resources/Sounds/Cursor");
				content.Load <SoundEffect>("Resources/Sounds/Cursor2");
				content.Load <SoundEffect>("Resources/Sounds/Click");
				
				( (Hartacon)Game ).status = "Loading Icons...";
				// Five inner lists are created first because the icons below are added by index.
				// Entry i holds the files "i-k" with k running from i+1 to 4, so index 0 gets four
				// icons, index 3 gets one, and index 4 holds only "removed".
				stateDmgIcons = new List<List<Texture2D>>();
				stateDmgIcons.Add (new List<Texture2D>());
				stateDmgIcons.Add (new List<Texture2D>());
				stateDmgIcons.Add (new List<Texture2D>());
				stateDmgIcons.Add (new List<Texture2D>());
				stateDmgIcons.Add (new List<Texture2D>());
				
				stateDmgIcons[0].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/0-1"));
				stateDmgIcons[0].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/0-2"));
				stateDmgIcons[0].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/0-3"));
				stateDmgIcons[0].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/0-4"));
				stateDmgIcons[1].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/1-2"));
				stateDmgIcons[1].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/1-3"));
				stateDmgIcons[1].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/1-4"));
				stateDmgIcons[2].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/2-3"));
				stateDmgIcons[2].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/2-4"));
				stateDmgIcons[3].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/3-4"));
				stateDmgIcons[4].Add (content.Load <Texture2D>("Resources/Pictures/StateDamage/removed"));
				
				// Entry i holds the files "i-k" with k running from 0 to i-1, so index 4 gets four
				// icons. Index 0 is the exception and holds the single file "0".
				equipDmgIcons = new List<List<Texture2D>>();
				equipDmgIcons.Add (new List<Texture2D>());
				equipDmgIcons.Add (new List<Texture2D>());
				equipDmgIcons.Add (new List<Texture2D>());
				equipDmgIcons.Add (new List<Texture2D>());
				equipDmgIcons.Add (new List<Texture2D>());
				
				equipDmgIcons[0].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/0"));
				equipDmgIcons[1].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/1-0"));
				equipDmgIcons[2].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/2-0"));
				equipDmgIcons[2].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/2-1"));
				equipDmgIcons[3].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/3-0"));
				equipDmgIcons[3].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/3-1"));
				equipDmgIcons[3].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/3-2"));
				equipDmgIcons[4].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/4-0"));
				equipDmgIcons[4].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/4-1"));
				equipDmgIcons[4].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/4-2"));
				equipDmgIcons[4].Add (content.Load <Texture2D>("Resources/Pictures/EquipDamage/4-3"));

				( (Hartacon)Game ).status = "Loading Elements...";
				// Every element's icon must exist. Unlike weapons, a missing element icon throws
				// and ends the whole load.
				elements = content.Load<List<ElementData>> ("XML/Elements/Elements");
				foreach (ElementData ed in elements)
				{
					ed.icon = content.Load <Texture2D>("Resources/Icons/Elements/" + ed.iconName);
				}

				( (Hartacon)Game ).status = "Loading Weapons...";
				// A weapon whose icon fails to load gets the shared Default icon instead, so one
				// missing file does not stop loading.
				weapons = content.Load<List<WeaponData>> ("XML/Weapons");
				foreach (WeaponData wd in weapons)
				{
					try
					{
						wd.icon = content.Load <Texture2D> ("Resources/Icons/Weapons/" + wd.iconName);
					}
					catch
					{
						wd.icon = content.Load <Texture2D> ("Resources/Icons/Default");
					}
				}

				( (Hartacon)Game ).status = "Loading Protections...";
				protections = content.Load<List<ProtectionData>> ("XML/Protections");
				foreach (ProtectionData pd in protections)
				{
					try
					{
						pd.icon = content.Load <Texture2D> ("Resources/Icons/Protections/" + pd.iconName);
					}
					catch
					{
						pd.icon = content.Load <Texture2D> ("Resources/Icons/Default");
					}
				}

				( (Hartacon)Game ).status = "Loading Animations...";
				// ContentPreload later loads one texture for each entry in this list, so this list
				// must be loaded before ContentPreload runs.
				skillAnimations = content.Load<List<AnimationData>> ("XML/Animations/Skills/SkillAnimations");

				( (Hartacon)Game ).status = "Loading Sequences...";
				// Equip, Guard and Quit are kept as separate XML assets and appended after the
				// main list, so SequenceData(id) finds them by their own ids.
				sequences = content.Load<List<SequenceData>> ("XML/Sequences/Sequences");
				sequences.Add (content.Load<SequenceData> ("XML/Sequences/Equip"));
				sequences.Add (content.Load<SequenceData> ("XML/Sequences/Guard"));
				sequences.Add (content.Load<SequenceData> ("XML/Sequences/Quit"));
				
				( (Hartacon)Game ).status = "Loading Skills...";
				skills = content.Load<List<SkillData>> ("XML/Skills");
				foreach (SkillData sd in skills)
				{
					try
					{
						sd.icon = content.Load <Texture2D> ("Resources/Icons/Skills/" + sd.iconName);
					}
					catch
					{
						sd.icon = content.Load <Texture2D> ("Resources/Icons/Default");
					}
				}
				// Sorting happens after the icon loop, so icons are attached whatever the order,
				// and the list ends up ordered by SkillData.SortById.
				skills.Sort (ValsaRel.SkillData.SortById);
				
				// Projectiles, destructibles and campaigns carry no textures, so each needs only a
				// single list load.
				projectiles = content.Load<List<ProjectileData>> ("XML/Projectiles/Projectiles");

				destructibles = content.Load<List<DestructibleData>> ("XML/Destructibles/Destructibles");

				campaigns = content.Load<List<CampaignData>> ("XML/Campaigns/Campaigns");
				
				( (Hartacon)Game ).status = "Loading States...";
				// A missing state icon throws and ends the load, because this loop has no Default
				// fallback.
				states = content.Load<List<StateData>> ("XML/States/States");
				foreach (StateData sd in states)
				{
					sd.icon = content.Load <Texture2D> ("Resources/Icons/States/" + sd.iconName);
				}
				statesAnimations = content.Load<List<AnimationData>> ("XML/Animations/States/StatesAnimations");
				
				( (Hartacon)Game ).status = "Loading Classes...";
				// Each class name is used as a folder and asset name for portraits, mugshots,
				// animation XML and animation frames. Everything loaded in this loop is discarded
				// and only warms the cache.
				classes = content.Load<List<CharacterClassData>> ("XML/CharacterClasses/CharacterClasses");
				foreach (CharacterClassData ccd in classes)
				{
					content.Load <Texture2D> ("Resources/Pictures/Portraits/" + ccd.name);
					content.Load <Texture2D> ("Resources/Pictures/Mugshots/" + ccd.name);
					content.Load<List<AnimationData>> ("XML/Animations/CharacterClasses/" + ccd.name);
					// Loads every file in the class's animation folder, so the number of frames
					// preloaded follows the files present on disk.
					string[] files = Directory.GetFiles (content.RootDirectory + "/Resources/Animations/Classes/" + ccd.name);
					foreach (string file_path in files)
					{
						FileInfo file_info = new FileInfo (file_path);
						content.Load <Texture2D> ("Resources/Animations/Classes/" + ccd.name + "/" +
						                          file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
					}
				}

				( (Hartacon)Game ).status = "Loading Stages...";
				locations = content.Load<List<LocationData>> ("XML/Locations/Locations");
				dungeonStages = content.Load<List<StageData>> ("XML/DungeonStages/DungeonStages");

				( (Hartacon)Game ).status = "Loading Tilesets...";
				{
					// Any file placed in the Tilesets folder becomes a tileset, appended in the
					// order the directory listing returns.
					string[] files = Directory.GetFiles (content.RootDirectory + "/XML/Tilesets");
					foreach (string file_path in files)
					{
						FileInfo file_info = new FileInfo (file_path);
						TilesetData tilesetData = content.Load<TilesetData> ("XML/Tilesets/" + file_info.Name.Remove (file_info.Name.Length - file_info.Extension.Length));
						tilesets.Add (tilesetData);
					}
					// Keeps the part of each tile filename before the first dot, so "grass.png"
					// becomes the asset "grass" inside the folder named by the tileset id.
					char[] seps = {'.'};
					for (int i = 0; i < tilesets.Count; i++)
					{
						TilesetData tilesetData = tilesets[i];
						for (int j = 0; j < tilesetData.tiles.Count; j++)
						{
							TileData tileData = tilesetData.tiles[j];
							content.Load <Texture2D>("Resources/Animations/Tiles/" + tilesetData.id + "/" + tileData.filename.Split (seps)[0]);
						}
					}
					
					( (Hartacon)Game ).status = "Loading Recruits...";
					{
						// A constant seed of 0 feeds GenerateCharacter, and the classes list must
						// already be loaded because GenerateCharacter looks up class data.
						HTRandom rng = new HTRandom (0);
						for (int i = 0; i < 108; i++)
						{
							// Picks a class id from GameValues.availableClasses, not from the
							// loaded class list. The lookup in GenerateCharacter then returns null
							// for any id missing from the XML.
							int classId = GameValues.availableClasses [rng.Next (GameValues.availableClasses.Length)];
							int level = 1 + rng.Next (20);
							// The rank bound is itself random. If Next(n) returns values from 0 to
							// n-1, the bound is 1 to 4, so rank 0 comes up most often.
							int rank = rng.Next (1 + rng.Next (4));
							Character character = GenerateCharacter (rng, i, classId, level, true, rank);
							recruits.Add (character);
						}
						// Sorting after generation means a recruit's position in the list no
						// longer matches the characterId i it was created with.
						recruits.Sort (Character.SortByLevel);
					}

					( (Hartacon)Game ).status = "Loading...";
					// Runs after skillAnimations is loaded, because ContentPreload loops over that
					// list.
					ContentPreload();

					( (Hartacon)Game ).status = "Loading Maps...";
					{
						// The SpriteBatch must already be registered as a game service before
						// loading reaches this point.
						SpriteBatch spriteBatch = (SpriteBatch)Game.Services.GetService(typeof (SpriteBatch));
						maps = new List<GameMap>();
						// Reads the project through the game's db field rather than this instance,
						// and each map takes its tileset from TilesetData(mapData.tilesetId), so
						// tilesets must be loaded before this loop.
						for (int i = 0; i < ((Hartacon)Game).db.project.maps.Count; i++)
						{
							MapData mapData = ((Hartacon)Game).db.project.maps[i];
							// A tileset id with no match passes null into the GameMap constructor.
							GameMap map = new GameMap (Game, mapData, ( (Hartacon)Game ).db.TilesetData(mapData.tilesetId), spriteBatch);
							map.Initialize();
							maps.Add (map);
						}
					}
					
					// Both achievement icons are required; a missing one throws and leaves
					// dbLoaded false.
					achievements = content.Load <List<AchievementData>> ("XML/Achievements/Achievements");
					foreach (AchievementData ad in achievements)
					{
						ad.icon1 = content.Load <Texture2D> ("Resources/Icons/Achievements/" + ad.iconName1);
						ad.icon2 = content.Load <Texture2D> ("Resources/Icons/Achievements/" + ad.iconName2);
					}
				}
				( (Hartacon)Game ).status = "Database Loaded...";
				( (Hartacon)Game ).dbLoaded = true;
			}
			catch ( Exception e )
			{
				// Only the message is printed, so status keeps its last value. The game can tell
				// from that value which step failed, while dbLoaded stays false.
				Console.WriteLine (e.Message);
			}
		}
		
		/// <summary>
		/// Loads fixed assets only so that later loads by the same names return the cached
		/// instances; every return value is discarded. A missing asset here throws into
		/// LoadDatabase's catch block and stops the rest of the load.
		/// </summary>
		private void ContentPreload()
		{
			// Any asset name in this method has to match its content path exactly, or loading
			// stops at that line.
			content.Load <Texture2D> ("Resources/Pictures/symbol-1-small");
			content.Load <Texture2D> ("Resources/Pictures/symbol-2-small");
			content.Load <Texture2D> ("Resources/Pictures/symbol-3-small");
			content.Load <Texture2D> ("Resources/Pictures/symbol-4-small");
			
			foreach (AnimationData ad in skillAnimations)
			{
				content.Load <Texture2D>("Resources/Animations/" + ad.textureName);
			}
			content.Load <AnimationData>("XML/Animations/Active");
			content.Load <AnimationData>("XML/Animations/ActiveFront");
			content.Load <AnimationData>("XML/Animations/Buried");
			content.Load <AnimationData>("XML/Animations/Circle-0");
			content.Load <AnimationData>("XML/Animations/Circle-1");
			content.Load <AnimationData>("XML/Animations/Circle-2");
			content.Load <AnimationData>("XML/Animations/Circle-3");
			content.Load <AnimationData>("XML/Animations/DefensiveStance");
			content.Load <AnimationData>("XML/Animations/Shadow");
			content.Load <AnimationData>("XML/Animations/Talking");
			content.Load <AnimationData>("XML/Animations/Thinking");
			content.Load <AnimationData>("XML/Animations/Tombstone-0");
			content.Load <AnimationData>("XML/Animations/Tombstone-1");
			content.Load <AnimationData>("XML/Animations/Tombstone-2");
			content.Load <AnimationData>("XML/Animations/Tombstone-3");
			
			content.Load <Texture2D>("Resources/Animations/active front");
			content.Load <Texture2D>("Resources/Animations/active");
			content.Load <Texture2D>("Resources/Animations/Buried");
			content.Load <Texture2D>("Resources/Animations/Circle-0");
			content.Load <Texture2D>("Resources/Animations/Circle-1");
			content.Load <Texture2D>("Resources/Animations/Circle-2");
			content.Load <Texture2D>("Resources/Animations/Circle-3");
			content.Load <Texture2D>("Resources/Animations/DefensiveStance");
			content.Load <Texture2D>("Resources/Animations/Shadow");
			content.Load <Texture2D>("Resources/Animations/Talking");
			content.Load <Texture2D>("Resources/Animations/Thinking");
			content.Load <Texture2D>("Resources/Animations/Tombstone-0");
			content.Load <Texture2D>("Resources/Animations/Tombstone-1");
			content.Load <Texture2D>("Resources/Animations/Tombstone-2");
			content.Load <Texture2D>("Resources/Animations/Tombstone-3");
			
			content.Load <Texture2D>("Resources/Animations/Tiles/attack_area");
			content.Load <Texture2D>("Resources/Animations/Tiles/attack_area_invalid");
			content.Load <Texture2D>("Resources/Animations/Tiles/attack_range");
			content.Load <Texture2D>("Resources/Animations/Tiles/attack_range_invalid");
			content.Load <Texture2D>("Resources/Animations/Tiles/cover");
			content.Load <Texture2D>("Resources/Animations/Tiles/move_range");
			content.Load <Texture2D>("Resources/Animations/Tiles/pivot");
			content.Load <Texture2D>("Resources/Animations/Tiles/skill_area");
			content.Load <Texture2D>("Resources/Animations/Tiles/skill_area_invalid");
			content.Load <Texture2D>("Resources/Animations/Tiles/skill_range");
			content.Load <Texture2D>("Resources/Animations/Tiles/skill_range_invalid");
			content.Load <Texture2D>("Resources/Animations/Tiles/skill_support_area");
			content.Load <Texture2D>("Resources/Animations/Tiles/skill_support_area_invalid");
			content.Load <Texture2D>("Resources/Animations/Tiles/skill_range_invalid");
			content.Load <Texture2D>("Resources/Animations/Tiles/view_area");
			content.Load <Texture2D>("Resources/Animations/Tiles/view_area_front");
			
			content.Load <SoundEffect>("Resources/Sounds/Fire");
			content.Load <SoundEffect>("Resources/Sounds/Water");
			content.Load <SoundEffect>("Resources/Sounds/Ice");
			content.Load <SoundEffect>("Resources/Sounds/Thunder");
			content.Load <SoundEffect>("Resources/Sounds/Wind");
			content.Load <SoundEffect>("Resources/Sounds/Earth");
			content.Load <SoundEffect>("Resources/Sounds/Punch");
			content.Load <SoundEffect>("Resources/Sounds/Axe");
			content.Load <SoundEffect>("Resources/Sounds/Spear");
			content.Load <SoundEffect>("Resources/Sounds/Arrow");
			content.Load <SoundEffect>("Resources/Sounds/Sword");
			content.Load <SoundEffect>("Resources/Sounds/Heal");
			content.Load <SoundEffect>("Resources/Sounds/Arrow impact");
			content.Load <SoundEffect>("Resources/Sounds/Powerdown");
			content.Load <SoundEffect>("Resources/Sounds/Success");
			content.Load <SoundEffect>("Resources/Sounds/SuccessB");
			content.Load <SoundEffect>("Resources/Sounds/Jump");
			content.Load <SoundEffect>("Resources/Sounds/Turn");
			content.Load <SoundEffect>("Resources/Sounds/Miss");
			content.Load <SoundEffect>("Resources/Sounds/Cast");
			content.Load <SoundEffect>("Resources/Sounds/Death");
			
			content.Load <TileData>("XML/Animations/Tiles/ViewArea");
			content.Load <TileData>("XML/Animations/Tiles/ViewAreaFront");
			content.Load <TileData>("XML/Animations/Tiles/MoveRange");
			content.Load <TileData>("XML/Animations/Tiles/AttackArea");
			content.Load <TileData>("XML/Animations/Tiles/AttackAreaInvalid");
			content.Load <TileData>("XML/Animations/Tiles/AttackRange");
			content.Load <TileData>("XML/Animations/Tiles/AttackRangeInvalid");
			content.Load <TileData>("XML/Animations/Tiles/SkillSupportArea");
			content.Load <TileData>("XML/Animations/Tiles/SkillSupportAreaInvalid");
			content.Load <TileData>("XML/Animations/Tiles/SkillArea");
			content.Load <TileData>("XML/Animations/Tiles/SkillAreaInvalid");
			content.Load <TileData>("XML/Animations/Tiles/SkillRange");
			content.Load <TileData>("XML/Animations/Tiles/SkillRangeInvalid");
			content.Load <TileData>("XML/Animations/Tiles/Cover");
			
			content.Load <AnimationData>("XML/Animations/Projectiles/Projectile0000");
			content.Load <AnimationData>("XML/Animations/Projectiles/Projectile0001");
			content.Load <AnimationData>("XML/Animations/Projectiles/Projectile0002");
			content.Load <AnimationData>("XML/Animations/Projectiles/Projectile0003");
			content.Load <AnimationData>("XML/Animations/Projectiles/Projectile0004");
			content.Load <AnimationData>("XML/Animations/Projectiles/Projectile0005");
			
			content.Load <Texture2D>("Resources/Pictures/counter");
			content.Load <Texture2D>("Resources/Pictures/support");
			content.Load <Texture2D>("Resources/Pictures/miss");
			content.Load <Texture2D>("Resources/Pictures/dodged");
			
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Darkness");
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Earth");
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Fire");
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Ice");
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Light");
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Thunder");
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Water");
			content.Load <Texture2D>("Resources/Pictures/Elements/Element Wind");
			
			content.Load <Texture2D>("Resources/Backgrounds/bg");
			content.Load <Texture2D>("Resources/Backgrounds/Main Menu");
			content.Load <Texture2D>("Resources/Backgrounds/Grassland");
			content.Load <Texture2D>("Resources/Backgrounds/Sand");
			content.Load <Texture2D>("Resources/Backgrounds/Interior");
			
			content.Load <Texture2D>("Resources/Pictures/Help/Campaign Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Campaign Help 2");
			content.Load <Texture2D>("Resources/Pictures/Help/Battle Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Battle Setup Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Battle Setup Help 2");
			content.Load <Texture2D>("Resources/Pictures/Help/Main Menu Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Facing Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Elevation Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Attacks and Skills Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Development Help");
			content.Load <Texture2D>("Resources/Pictures/Help/Status Ailments Help");
		}
		
		/// <summary>
		/// Renders each loaded map into the shared full-size target, then draws it scaled into a
		/// quarter-size target stored by map id. Needs maps from LoadDatabase, so it belongs after
		/// dbLoaded is set.
		/// </summary>
		public void LoadPreviews ( GameTime gameTime, SpriteBatch spriteBatch )
		{
			// Created once per call and reused for every map, so the drawing for each map
			// overwrites the previous map's image.
			preview = new RenderTarget2D (Hartacon.graphicsDeviceManager.GraphicsDevice, 2048, 1536);
			for (int i = 0; i < ( (Hartacon)Game ).db.maps.Count; i++)
			{
				GameMap map = ( (Hartacon)Game ).db.maps[i];
				// GetMapPreview draws into preview, and the scaled copy below reads preview right
				// away, before the next map overwrites it.
				map.GetMapPreview (gameTime, preview);
				// The size is a quarter of the map's bounding box; for example, a 1600 by 1200 box
				// gives a 400 by 300 preview. Drawing with mapPreview.Bounds as the destination
				// squeezes the whole 2048 by 1536 source into it.
				RenderTarget2D mapPreview = new RenderTarget2D (Hartacon.graphicsDeviceManager.GraphicsDevice,
				                                                map.BoundingBox().Width / 4,
				                                                map.BoundingBox().Height / 4);
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget (mapPreview);
				// Clears to transparent so that parts of the preview the map does not cover stay
				// see-through.
				Hartacon.graphicsDeviceManager.GraphicsDevice.Clear (Color.Transparent);
				spriteBatch.Begin (SpriteSortMode.FrontToBack, BlendState.AlphaBlend);	
				spriteBatch.Draw (preview,
				                  mapPreview.Bounds,
				                  preview.Bounds,
				                  Color.White);
				spriteBatch.End();
				// Sets the render target back to null so that later drawing goes to the back
				// buffer again.
				Hartacon.graphicsDeviceManager.GraphicsDevice.SetRenderTarget (null);
				( (Hartacon)Game ).db.AddMapPreview (map.Id, mapPreview);
			}
			// Forces a collection after many render targets have been created in this call.
			System.GC.Collect();
		}
		
		/// <summary>
		/// Gives every custom map and every project map a new Player built from its author id and
		/// name, then passes it to Steam.SetSteamAvatar. Any player set earlier is replaced.
		/// </summary>
		public void LoadPlayers ( GraphicsDevice graphics )
		{
			foreach (MapData md in customMaps)
			{
				md.player = new Player();
				md.player.Id = md.authorId;
				md.player.Username = md.author;
				Steam.SetSteamAvatar (md.player, graphics, Game);
			}
			foreach (MapData md in project.maps)
			{
				md.player = new Player();
				md.player.Id = md.authorId;
				md.player.Username = md.author;
				Steam.SetSteamAvatar (md.player, graphics, Game);
			}
		}
		
		/// <summary>
		/// Creates the character with the class found by id and calls Initialize before returning
		/// it. The same rng flows into the constructor, so draws made there come from the caller's
		/// sequence.
		/// </summary>
		public Character GenerateCharacter ( HTRandom rng, int characterId, int classId, int level, bool extras, int rank )
		{
			CharacterClassData classData = CharacterClassData (classId);
			Character character = new Character (Game, characterId, classData, level, rank, extras, rng);
			character.Initialize();
			return character;
		}
		
		/// <summary>
		/// Returns the first loaded campaign; the List indexer throws if no campaign was loaded.
		/// </summary>
		public CampaignData CampaignData ( )
		{
			return ( campaigns[0] );
		}
		
		/// <summary>
		/// Linear scan that returns the first location with a matching id, or null if none matches.
		/// The lookups below follow the same rule for their own lists.
		/// </summary>
		public LocationData LocationData ( int id )
		{
			foreach (LocationData ld in locations)
			{
				if (ld.id == id)
				{
					return ld;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Always returns a new list, which is empty when no location has the given type.
		/// </summary>
		public List<LocationData> LocationsByType ( LocationType type )
		{
			List<LocationData> locationData = new List<LocationData>();
			foreach (LocationData ld in locations)
			{
				if (ld.locationType == type)
				{
					locationData.Add(ld);
				}
			}
			return locationData;
		}
		
		public StageData StageData ( int id )
		{
			foreach (StageData sd in dungeonStages)
			{
				if (sd.id == id)
				{
					return sd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Matches on the Element value rather than on an id.
		/// </summary>
		public ElementData ElementData ( Element element )
		{
			foreach (ElementData ed in elements)
			{
				if (ed.element == element)
				{
					return ed;
				}
			}
			return null;
		}
		
		public SequenceData SequenceData ( int id )
		{
			foreach (SequenceData sd in sequences)
			{
				if (sd.id == id)
				{
					return sd;
				}
			}
			return null;
		}
		
		public StateData StateData ( int id )
		{
			foreach (StateData sd in states)
			{
				if (sd.id == id)
				{
					return sd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Reads statesAnimations, which is null until loading assigns it, so calling this earlier
		/// throws.
		/// </summary>
		public AnimationData StateAnimationData ( int id )
		{
			foreach (AnimationData ad in statesAnimations)
			{
				if (ad.id == id)
				{
					return ad;
				}
			}
			return null;
		}
		
		public SkillData SkillData ( int id )
		{
			foreach (SkillData sd in skills)
			{
				if (sd.id == id)
				{
					return sd;
				}
			}
			return null;
		}
		
		public WeaponData WeaponData ( int id )
		{
			foreach (WeaponData wd in weapons)
			{
				if (wd.id == id)
				{
					return wd;
				}
			}
			return null;
		}
		
		public AnimationData SkillAnimationData ( int id )
		{
			foreach (AnimationData ad in skillAnimations)
			{
				if (ad.id == id)
				{
					return ad;
				}
			}
			return null;
		}
		
		public ProtectionData ProtectionData ( int id )
		{
			foreach (ProtectionData pd in protections)
			{
				if (pd.id == id)
				{
					return pd;
				}
			}
			return null;
		}
		
		public TilesetData TilesetData ( int id )
		{
			foreach (TilesetData td in tilesets)
			{
				if (td.id == id)
				{
					return td;
				}
			}
			return null;
		}
		
		public CharacterClassData CharacterClassData ( int id )
		{
			foreach (CharacterClassData ccd in classes)
			{
				if (ccd.id == id)
				{
					return ccd;
				}
			}
			return null;
		}
		
		public ProjectileData ProjectileData ( int id )
		{
			foreach (ProjectileData pd in projectiles)
			{
				if (pd.id == id)
				{
					return pd;
				}
			}
			return null;
		}
		
		public DestructibleData DestructibleData ( int id )
		{
			foreach (DestructibleData dd in destructibles)
			{
				if (dd.id == id)
				{
					return dd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// On a miss this returns a new blank 1 by 1 texture without storing it, so every call for
		/// an unknown id allocates another texture.
		/// </summary>
		public Texture2D MapPreview ( int id )
		{
			if (mapPreviews.ContainsKey (id))
			{
				return mapPreviews[id];
			}
			return new Texture2D (Hartacon.graphicsDeviceManager.GraphicsDevice, 1, 1);
		}
		
		/// <summary>
		/// Ids below 500 resolve through the project; 500 and above search customMaps. For example,
		/// 12 goes to project.Map(12) and 503 goes to CustomMapData(503).
		/// </summary>
		public MapData MapData ( int id )
		{
			if (id < 500)
			{
				return project.Map (id);
			}
			else
			{
				return CustomMapData (id);
			}
		}
		
		public MapData CustomMapData ( int id )
		{
			foreach (MapData md in customMaps)
			{
				if (md.id == id)
				{
					return md;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Replaces every entry with a matching id. If none matches, the map is not added.
		/// </summary>
		public void UpdateCustomMap ( MapData map )
		{
			for (int i = 0; i < customMaps.Count; i++)
			{
				if (customMaps[i].id == map.id)
				{
					customMaps[i] = map;
				}
			}
		}
		
		/// <summary>
		/// Removes only the first map with a matching id.
		/// </summary>
		public void RemoveCustomMap ( int id )
		{
			foreach (MapData md in customMaps)
			{
				if (md.id == id)
				{
					customMaps.Remove (md);
					// The break is required, because continuing a foreach over a list just changed
					// by Remove throws InvalidOperationException.
					break;
				}
			}
		}
		
		/// <summary>
		/// Uses the indexer, so an existing preview for the id is overwritten instead of throwing
		/// as Add would.
		/// </summary>
		public void AddMapPreview ( int id, Texture2D texture )
		{
			mapPreviews[id] = texture;
		}
		
		/// <summary>
		/// Counts only the built-in project maps, not customMaps.
		/// </summary>
		public int DefaultMapsCount ()
		{
			return project.maps.Count;
		}
		
		/// <summary>
		/// Weighted random pick in two passes. The first pass sums the weights of weapons that
		/// match the equipment flags and the category, where Auto accepts any category. The second
		/// pass adds up the same weights in the same order and returns the first weapon whose
		/// running total exceeds the drawn value. It returns null when no weapon is reached.
		/// </summary>
		public WeaponData GetRandomWeapon ( int level, WeaponCategory wc, bool regularEquipment, bool specialEquipment, HTRandom rng )
		{
			int weightTotal = 0;
			foreach (WeaponData wd in weapons)
			{
				if ((regularEquipment && !wd.specialEquipment) ||
				    (specialEquipment && wd.specialEquipment))
				{
					if (wc == WeaponCategory.Auto || wd.category == wc)
					{
						// This window and the next give each weapon a weight spread over three
						// levels. With treasureChance 10 and treasureLevel 4, level 4 adds 10*1/2
						// = 5, level 5 adds 10*2/2 = 10, level 6 adds 10*1/2 = 5, and levels 3 or
						// 7 add nothing.
						if (level >= wd.treasureLevel && level < wd.treasureLevel + 1)
						{
							// The cast to int truncates, so a small treasureChance can round down
							// to zero and that weapon can never be chosen at that level.
							weightTotal += ( int )( wd.treasureChance * ( level - wd.treasureLevel + 1 ) / 2f );
						}
						if (level >= wd.treasureLevel + 1 && level < wd.treasureLevel + 3)
						{
							weightTotal += ( int )( wd.treasureChance * ( wd.treasureLevel - level + 3 ) / 2f );
						}
					}
				}
			}
			// The half offset puts the draw strictly between two whole totals. If Next returns 0
			// to 14 for a total of 15, weapons weighing 5 and then 10 are chosen for draws 0 to 4
			// and 5 to 14.
			double rand = 0.5 + rng.Next (weightTotal);
			weightTotal = 0;
			foreach (WeaponData wd in weapons)
			{
				if ((regularEquipment && !wd.specialEquipment) ||
				    (specialEquipment && wd.specialEquipment))
				{
					if (wc == WeaponCategory.Auto || wd.category == wc)
					{
						if (level >= wd.treasureLevel && level < wd.treasureLevel + 1)
						{
							weightTotal += ( int )( wd.treasureChance * ( level - wd.treasureLevel + 1 ) / 2f );
						}
						if (level >= wd.treasureLevel + 1 && level < wd.treasureLevel + 3)
						{
							weightTotal += ( int )( wd.treasureChance * ( wd.treasureLevel - level + 3 ) / 2f );
						}
					}
				}
				// This check sits outside the filters. A skipped weapon leaves the total
				// unchanged, and the total did not exceed rand at the previous check, so a skipped
				// weapon is never returned.
				if (weightTotal > rand)
				{
					return wd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Same two-pass weighted pick as GetRandomWeapon, using the equipment type in place of the
		/// category. Auto accepts any type.
		/// </summary>
		public ProtectionData GetRandomProtection ( int level, EquipmentType et, bool regularEquipment, bool specialEquipment, HTRandom rng )
		{
			int weightTotal = 0;
			foreach (ProtectionData pd in protections)
			{
				if ((regularEquipment && !pd.specialEquipment) ||
				    (specialEquipment && pd.specialEquipment))
				{
					if (et == EquipmentType.Auto || pd.type == et)
					{
						if (level >= pd.treasureLevel && level < pd.treasureLevel + 1)
						{
							weightTotal += ( int )( pd.treasureChance * ( level - pd.treasureLevel + 1 ) / 2f );
						}
						if (level >= pd.treasureLevel + 1 && level < pd.treasureLevel + 3)
						{
							weightTotal += ( int )( pd.treasureChance * ( pd.treasureLevel - level + 3 ) / 2f );
						}
					}
				}
			}
			double rand = 0.5 + rng.Next (weightTotal);
			weightTotal = 0;
			foreach (ProtectionData pd in protections)
			{
				if ((regularEquipment && !pd.specialEquipment) ||
				    (specialEquipment && pd.specialEquipment))
				{
					if (et == EquipmentType.Auto || pd.type == et)
					{
						if (level >= pd.treasureLevel && level < pd.treasureLevel + 1)
						{
							weightTotal += ( int )( pd.treasureChance * ( level - pd.treasureLevel + 1 ) / 2f );
						}
						if (level >= pd.treasureLevel + 1 && level < pd.treasureLevel + 3)
						{
							weightTotal += ( int )( pd.treasureChance * ( pd.treasureLevel - level + 3 ) / 2f );
						}
					}
				}
				if (weightTotal > rand)
				{
					return pd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Lists shop weapons of one category whose treasureLevel is at most level and that are not
		/// flagged noShop. Weapon id 0 is always left out.
		/// </summary>
		public List<WeaponData> ShopWeaponData ( WeaponCategory weaponCategory, int level )
		{
			List<WeaponData> tempData = new List<WeaponData>();
			foreach (WeaponData wd in weapons)
			{
				if (wd.id != 0 &&
				    wd.category == weaponCategory && 
				    !wd.noShop &&
				    wd.treasureLevel <= level)
				{
					tempData.Add (wd);
				}
			}
			return tempData;
		}
		
		/// <summary>
		/// Same filter for protections, except that it has no id 0 exclusion.
		/// </summary>
		public List<ProtectionData> ShopProtectionData ( EquipmentType equipmentType, int level )
		{
			List<ProtectionData> tempData = new List<ProtectionData>();
			foreach (ProtectionData pd in protections)
			{
				if (pd.type == equipmentType && 
				    !pd.noShop &&
				    pd.treasureLevel <= level)
				{
					tempData.Add (pd);
				}
			}
			return tempData;
		}
		
		/// <summary>
		/// SkillCategory.Auto returns every skill in sorted id order; any other category keeps only
		/// the skills in that category.
		/// </summary>
		public List<SkillData> ShopSkillData ( SkillCategory category )
		{
			List<SkillData> tempData = new List<SkillData>();
			foreach (SkillData sd in skills)
			{
				if (category == SkillCategory.Auto ||
				    sd.category == category)
				{
					tempData.Add (sd);
				}
			}
			return tempData;
		}
	}
}
