using System.Collections;
using UnityEngine;
using Assets.Modules.utils;
using Assets.modules.ServerApi;

namespace Assets.scripts.moduleImplementations.ServerApi {
	/// <summary>
	/// Класс  - обертка для серверных методов требующих авторизации.
	/// </summary>
	public abstract class CommonAuthorizedServerApi:BaseServerApi {
		protected readonly IAuthorizationServerApi authServerApi;

		// максимальнео время ожидания после истечения котрого вызываем login
		private const float RELOGIN_ON_WAIT_TIMEOUT = 45f;

		/// <summary>
		/// authServerApi supplies the session state that every authorized call checks before it
		/// runs.
		/// </summary>
		public CommonAuthorizedServerApi(IAuthorizationServerApi authServerApi, string hostUrl) : base(hostUrl) {
			this.authServerApi = authServerApi;
		}
		/// <summary>
		/// Проверка метода на возможность исполнения
		/// </summary>
		/// <returns>true - метод можно исполнить.</returns>
		protected virtual bool IsAbleToRun() {
			return authServerApi.CurrentSessionState == SessionState.Opened;
		}
		/// <summary>
		/// Запускает метод сразу либо после ожидания авторизации.
		/// </summary>
		protected void WaitAndRun(System.Action<ServerApiCallbacks, object> DoAction, 
			ServerApiCallbacks cbs, object args=null)
		{

			// None and WaitingForSync are treated as "login still in progress", so the call is
			// deferred; any other state that is not Opened fails at once with
			// NotAuthServerApiError.
			if (authServerApi.CurrentSessionState == SessionState.None ||
				authServerApi.CurrentSessionState == SessionState.WaitingForSync)
				CoroutineRunner.ImmortalInstance.RunCoroutine(WaitForAuth(DoAction, cbs,args));
			else if (!IsAbleToRun()) {
				if (cbs.fail!=null)
					cbs.fail (BaseServerApi.NotAuthServerApiError);
			}
			else
				DoCheckedRun (DoAction, cbs,args);
		}
		/// <summary>
		/// Polls every 0.1 s until the session opens; after 45 s of waiting it forces a login (only
		/// from Closed or Opened) and restarts the 45 s clock, so it keeps retrying and never gives
		/// up.
		/// </summary>
		IEnumerator WaitForAuth(System.Action<ServerApiCallbacks, object> DoAction, ServerApiCallbacks cbs, object args=null) {
			var startWait=Time.realtimeSinceStartup;
			while (!IsAbleToRun()) {
				yield return new WaitForSeconds (0.1f);

				//слишком долго ждем
				if (Time.realtimeSinceStartup - startWait > RELOGIN_ON_WAIT_TIMEOUT) {
					// Resetting the start time here means a forced login happens at most once per
					// 45 s window, not on every poll after the timeout.
					startWait=Time.realtimeSinceStartup;
					if (authServerApi.CurrentSessionState == SessionState.Closed ||
						authServerApi.CurrentSessionState == SessionState.Opened)
						authServerApi.Login(isForceLogin:true);
				}
			}

			DoCheckedRun (DoAction, cbs,args);
		}
		
		/// <summary>
		/// Делает проверку после вызова сервера, и в случае если сервер вернул NotLoggedInError, обратается к серверу за авторизацией
		/// ждет и вызывает переданный метод заного. Если же пользователь не авторизован но не получен NotLoggedInError то метод вернет ошибку.
		/// </summary>
		private void DoCheckedRun(System.Action<ServerApiCallbacks, object> doAction, 
			ServerApiCallbacks cbs, object args) {
			// The success callback is passed through unchanged; only the fail path is wrapped, so
			// a NotAuth error triggers a forced login and a retry instead of reaching the caller.
			doAction(new ServerApiCallbacks(cbs.success, (error) => {
                //если не авторизован пытаемся войти и повторяем вызов
                if (error == NotAuthServerApiError) {
					//если фэйл, значит надо перезайти, т.к. мы зашли с другого устройства
					if (authServerApi.CurrentSessionState == SessionState.Closed ||
						authServerApi.CurrentSessionState == SessionState.Opened)
						authServerApi.Login(isForceLogin:true);
						
					// The retry goes back through WaitForAuth, so the action reruns only once the
					// session is Opened again; every further NotAuth answer repeats this loop with
					// no retry limit.
					CoroutineRunner.ImmortalInstance.StartCoroutine(WaitForAuth(doAction, cbs,args));
				}
				else if (cbs.fail != null) cbs.fail(error);
			}), args);
		}
	}
}
