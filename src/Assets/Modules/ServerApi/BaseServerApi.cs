using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.modules.utils.Json;
using UnityEngine;
using System;

namespace Assets.modules.ServerApi
{
    /// <summary>
    /// Either callback may be null; every caller here checks for null before invoking.
    /// </summary>
    public class ServerApiCallbacks {
        public Action<JSONNode> success;
        public Action<ServerApiError> fail;
        public ServerApiCallbacks(Action<JSONNode> success, Action<ServerApiError> fail){
            this.success = success;
            this.fail = fail;
        }
    }
    
    public class BaseServerApi : IServerApi
    {
        static readonly Dictionary<RequestType, string> RequestType2String = new Dictionary<RequestType, string>() {
            {RequestType.GET, "get"}, {RequestType.POST, "post"}, {RequestType.PUT, "put"}, {RequestType.DELETE, "delete"}
        };
        const string ErrorJsonField = "error";
        const string ErrorTypeJsonField = "type";
        const string ErrorDescriptionJsonField = "description";


        /// <summary>
        /// These errors are shared singletons, so callers can tell them apart by reference, as
        /// DoCheckedRun does with NotAuthServerApiError.
        /// </summary>
        private static ServerApiError emptyAnswerServerApiError = new ServerApiError(string.Empty, "answer is null or empty string");
        private static ServerApiError badAnswerServerApiError = new ServerApiError(string.Empty, "answer is not json");
        private static ServerApiError networkErrorServerApiError = new ServerApiError(string.Empty, "network error");
        private static ServerApiError notAuthServerApiError = new ServerApiError(string.Empty, "not auth");

        //url adress of server 
        protected readonly string hostUrl;

        public static ServerApiError EmptyAnswerServerApiError { get { return emptyAnswerServerApiError; } }
        public static ServerApiError BadAnswerServerApiError { get { return badAnswerServerApiError; } }
        public static ServerApiError NetworkErrorServerApiError { get { return networkErrorServerApiError; } }
        public static ServerApiError NotAuthServerApiError { get { return notAuthServerApiError; } }

        public BaseServerApi(string hostUrl)
        {
            this.hostUrl = hostUrl;
        }

        /// <summary>
        /// Формирует и отпарвляет http запрос на сервер. Обратабывает резульат передавая данные в callback-и.
        /// </summary>
        /// <param name="urlPath">путь на сервере, например /api/user</param>
        /// <param name="requestType">тип запроса GET|POST|...</param>
        /// <param name="data">данные для отпрвыки в строковом формате</param>
        /// <param name="callbacks">callback-и, передаваемые в обработчики ответа</param>
        /// <param name="onSuccessRequestCallback">callback вызывается после разбора данных</param>
        /// <param name="onFailedRequestCallback">callback вызывается при ошибке</param>
        protected void SendNetworkRequest(string urlPath, RequestType requestType, string data, 
            ServerApiCallbacks callbacks, 
            Action<ServerApiCallbacks, string> onSuccessRequestCallback,
            Action<ServerApiCallbacks, ServerApiError> onFailedRequestCallback)
        {
            var nr = NetworkRequestManager.getInstance().getNetworkRequestInstance();
            // The HTTP verb is sent as a "_method" field instead of as the real request method;
            // the request type must be one of the four keys in RequestType2String, or the lookup
            // throws KeyNotFoundException.
            var args = new Dictionary<string, string>() { { "_method", RequestType2String[requestType] } };
            // The "data" field is omitted when the payload is null or empty, so the server sees no
            // data field at all rather than an empty one.
            if (!string.IsNullOrEmpty(data))
                args.Add("data", data);

            //метод вызываемый когда запрос успешно отправлен и получен с сервера               
            nr.send(hostUrl + urlPath, args, new ServerApiRequestReceiver(callbacks, 
                onSuccessRequestCallback, 
                onFailedRequestCallback));                
        }
        /// <summary>
        /// Raw overload: the answer string and the network error go straight to the delegates,
        /// without JSON parsing or ServerApiError mapping.
        /// </summary>
        protected void SendNetworkRequest(string urlPath, RequestType requestType, string data,
            Action<string> onSuccessRequestCallback,
            Action<NetworkRequest.NetworkRequestError> onFailedRequestCallback) {
            var nr = NetworkRequestManager.getInstance().getNetworkRequestInstance();
            var args = new Dictionary<string, string>() { { "_method", RequestType2String[requestType] } };
            if (!String.IsNullOrEmpty(data))
                args.Add("data", data);

            nr.send(hostUrl + urlPath, args, new NetworkRequestDelegate(onSuccessRequestCallback, onFailedRequestCallback));
        }

        /// <summary>
        /// Сервер возвращает json в форме:
        /// - текстовое сообщение в случае ошибки
        /// - json строка {data:"data"}
        /// метод ProcessAnswer обратабывает эти два варианта ответа и передает в onSuccessCallback(если ошибки нет) либо
        /// ServerApiError в onFailCallback, в случае ошибки.
        /// </summary>
        /// <param name="answer">строка ответа от сервера</param>
        /// <param name="onSuccessCallback">метод вылывающийся если нет ошибки</param>
        /// <param name="onFailCallback">метод вызывающийся если есть ошибка</param>
        protected void ProcessAnswer(string answer, 
            Action<JSONNode> onSuccessCallback, 
            Action<ServerApiError> onFailCallback) {

            // Empty answers are rejected before the parse task is queued, so parsing never runs on
            // null or "".
            if (string.IsNullOrEmpty(answer))
            {
                if (onFailCallback != null)
                    onFailCallback(BaseServerApi.EmptyAnswerServerApiError);
                return;
            }

            // Parsing runs as a hard task, so both callbacks fire later from the completion
            // handler, not inside this call. A parse exception is turned into null, which is
            // reported as BadAnswerServerApiError.
            HardTaskManager.runHardTask((toParse) => {
                try {
                    return JSON.Parse((string)toParse);
                }
                catch (Exception) {
                    return null;
                }

            }, 
            (parseResult) => {
                
                JSONNode answerJson = parseResult as JSONNode;

                if (answerJson == null) {
                    if (onFailCallback != null)
                        onFailCallback(BaseServerApi.BadAnswerServerApiError);
                    return;
                }

                //если ответ содержит ошибку
                if (!JSON.IsNull(answerJson, ErrorJsonField))
                {
                    var serverError = answerJson[ErrorJsonField];
                    var error = new ServerApiError((string)serverError[ErrorTypeJsonField], (string)serverError[ErrorDescriptionJsonField]);
                    if (onFailCallback != null)
                        onFailCallback(error);
                    return;
                }

                if (onSuccessCallback != null)
                    onSuccessCallback(answerJson);
            }, answer);
           
        }

        #region request callbacks
        /// <summary>
        /// Вызывается когда получен ответ от сервера.
        /// </summary>
        /// <param name="answer">строка ответ</param>
        protected void OnSuccessRequest(ServerApiCallbacks cb, string answer)
        {
            // Callbacks from the ServerApiCallbacks bundle are forwarded as-is; a null success or
            // fail is allowed and simply skipped.
            ProcessAnswer(answer, cb.success, cb.fail);
        } 

        /// <summary>
        /// Вызвается при неудачной отправке запроса.
        /// </summary>
        /// <param name="error">причина ошибки</param>
        protected void OnFailedRequest(ServerApiCallbacks cb, ServerApiError error)
        {
            if (cb.fail != null)
                cb.fail(error);
        }
        #endregion
    }
}
