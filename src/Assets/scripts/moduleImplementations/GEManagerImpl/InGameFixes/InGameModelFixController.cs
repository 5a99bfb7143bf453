/*
 * Runs a sequence of in-game model fixes over single models or over whole sets of levels and level
 * selectors, and logs which fixes changed something. The per-model overload tries each fix in
 * order and isolates failures. The collection overload calls it for every attached in-game model
 * and marks the owner Modified when any fix reported a change.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockGenerator;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes
{
	public class InGameModelFixController
	{
		public InGameModelFixController()
		{
		}

		/// <summary>
		/// A fix that throws is logged and skipped, and later fixes still run. It doesn't count as
		/// a change, even if it altered the model before failing.
		/// </summary>
		public bool Fix(IEnumerable<IInGameModelFix> fixes, InGameModel inGame, string logHeaderMsg = null)
		{
			if(logHeaderMsg == null)
			{
				logHeaderMsg = string.Empty;
			}

			DebugConsole.Log(string.Format("---- {0}inGame.id:{1} ----", logHeaderMsg, inGame.Id));

			bool hasChanges = false;
			foreach(IInGameModelFix fix in fixes)
			{
				var fixName = fix.GetType().Name;
				try
				{
					if(fix.FixInGame(inGame))
					{
						Debug.LogWarning(string.Format("fix:{0}", fixName));
						hasChanges = true;
					}
				}catch(Exception e)
				{
					Debug.LogError(string.Format("fix:{0} EXCEPTION:{1} exceptionMessage:{2}", fixName, e.GetType().Name, e.Message));
				}
			}

			return hasChanges;
		}

		/// <summary>
		/// The fixes sequence is enumerated once per in-game model, so it must be re-enumerable.
		/// Null collections and owners without an in-game model are skipped.
		/// </summary>
		public bool Fix(IEnumerable<IInGameModelFix> fixes, IEnumerable<LvlModel> levels, IEnumerable<InGameSelectorModel> adaptivities)
		{
			bool hasChanges = false;

			if(levels != null)
			{
				foreach(LvlModel lvl in levels)
				{
					if(lvl.InGame != null)
					{
						string lvlId = lvl.Id.ToString();
						string lvlTitle = lvl.Title;
						string lvlEpisode = lvl.Episode != null ? lvl.Episode.Name : "null";

						if(Fix(fixes, lvl.InGame, string.Format("lvlId:{0} | lvlTitle:{1} | episodeName:{2} | ", lvlId, lvlTitle, lvlEpisode)))
						{
							lvl.status = GEModel.GEMStatus.Modified;
							hasChanges = true;
						}
					}
				}
			}

			if(adaptivities != null)
			{
				foreach(InGameSelectorModel adaptivity in adaptivities)
				{
					if(adaptivity.InGame != null)
					{
						string lvlSelectorId = adaptivity.Id.ToString();
						// A missing level or episode appears in the log header as the text null
						// instead of causing a failure.
						string lvlId = adaptivity.Level != null ? adaptivity.Level.Id.ToString() : "null";
						string lvlTitle = adaptivity.Level != null ? adaptivity.Level.Title : "null";
						string lvlEpisode = adaptivity.Level != null && adaptivity.Level.Episode != null ? adaptivity.Level.Episode.Name : "null";

						if(Fix(fixes, adaptivity.InGame, string.Format("selectorId:{0} | lvlId:{1} | lvlTitle:{2} | episodeName:{3} | ", lvlSelectorId, lvlId, lvlTitle, lvlEpisode)))
						{
							adaptivity.status = GEModel.GEMStatus.Modified;
							hasChanges = true;
						}
					}
				}
			}

			return hasChanges;
		}
	}
}
