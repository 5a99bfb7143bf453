/*
 * Callback shapes for server API events: the sender plus either the JSON answer or the error.
 */
using Assets.modules.utils.Json;

namespace Assets.modules.ServerApi
{
    public delegate void RequestSuccessCompletedDelegate<T>(T sender, JSONNode answer);

    public delegate void RequestFailedCompletedDelegate<T>(T sender, ServerApiError error);
}
