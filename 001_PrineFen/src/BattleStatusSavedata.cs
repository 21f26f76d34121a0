using System.Collections.Generic;
using System.IO;
using ValsaRel;
using BelveVik;

namespace PrineFen
{
	/// <summary>
	/// Guarda las variables necesarias para restaurar el estado de
	/// batalla de un jugador.</summary>
	public class BattleStatusSavedata
	{
		public int hp;
		public int mp;

		// Guardamos los estados alterados de esta manera
		// por simplicidad, facilita la serialización y deserialización
		public int[] alteredStatesIds;
		/// <summary>
		/// The three arrays are parallel: index i in each describes the same altered state, so they
		/// must always share a length.
		/// </summary>
		public int[] alteredStatesFills;
		public int[] alteredStatesTurns;

		public BattleStatusSavedata()
		{
		}

		public BattleStatusSavedata(BattleStatus battleStatus)
		{
			hp = battleStatus.hp;
			mp = battleStatus.mp;
			alteredStatesIds = new int[battleStatus.alteredStates.Count];
			alteredStatesFills = new int[battleStatus.alteredStates.Count];
			alteredStatesTurns = new int[battleStatus.alteredStates.Count];
			for (int i = 0; i < battleStatus.alteredStates.Count; ++i)
			{
				alteredStatesIds[i] = battleStatus.alteredStates[i].id;
				alteredStatesFills[i] = battleStatus.alteredStates[i].fill;
				alteredStatesTurns[i] = battleStatus.alteredStates[i].turns;
			}
		}

		public void Serialize(NetMessage msg)
		{
			msg.Write(hp);
			msg.Write(mp);
			// Only the ids length is written, and the fills and turns arrays are assumed to be at
			// least as long.
			msg.Write(alteredStatesIds.Length);
			for (int i = 0; i < alteredStatesIds.Length; ++i)
			{
				msg.Write(alteredStatesIds[i]);
				msg.Write(alteredStatesFills[i]);
				msg.Write(alteredStatesTurns[i]);
			}
		}

		public void Deserialize(NetMessage inc)
		{
			hp = inc.ReadInt32();
			mp = inc.ReadInt32();
			// Read order must mirror Serialize: hp, mp, count, then one id/fill/turns triple per
			// state.
			int n = inc.ReadInt32();
			// A negative count is rejected before the read loop.
			if (n < 0)
				throw new InvalidDataException("Invalid altered states count.");

			// Las listas crecen según los datos realmente leídos del mensaje
			List<int> ids = new List<int>();
			List<int> fills = new List<int>();
			List<int> turns = new List<int>();
			for (int i = 0; i < n; ++i)
			{
				ids.Add(inc.ReadInt32());
				fills.Add(inc.ReadInt32());
				turns.Add(inc.ReadInt32());
			}
			alteredStatesIds = ids.ToArray();
			alteredStatesFills = fills.ToArray();
			alteredStatesTurns = turns.ToArray();
		}
	}
}
