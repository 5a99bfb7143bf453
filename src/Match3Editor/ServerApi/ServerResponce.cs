/*
 * Adapts NetworkRequest results to a single callback that takes the answer and an error. On
 * failure it passes a null answer and a BaseServerError built from the error's text. On success it
 * passes the answer together with ValidateServerAnswer's result, which is always null.
 */
using System;

namespace Match3Editor.ServerApi
{
    public class ServerResponce : NetworkRequest.NetworkRequestResiver
    {
        private readonly Action<string,IServerError> cb;

        public ServerResponce(Action<string, IServerError> cb)
        {
            this.cb = cb;
        }

        public void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error)
        {

            this.cb(null, ConvertNetworkRequestError2ServerError(error));
        }

        public void onSuccessRequest(NetworkRequest request, string answer)
        {
            this.cb(answer, ValidateServerAnswer(answer));
        }

        private IServerError ValidateServerAnswer(string serverAnswer)
        {
            return null;
        }
        
        private IServerError ConvertNetworkRequestError2ServerError(NetworkRequest.NetworkRequestError error)
        {
            return new BaseServerError(error.ToString());
        }
    }

    /// <summary>
    /// Holds an error message that is set once, in the constructor.
    /// </summary>
    public class BaseServerError : IServerError
    {
        string _Msg;

        public BaseServerError(string Msg)
        {
            this._Msg = Msg;
        }

        public string Msg
        {
            get
            {
                return _Msg;
            }
        }

    }
}
