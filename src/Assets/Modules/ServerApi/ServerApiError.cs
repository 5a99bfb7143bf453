/*
 * Immutable error value for server calls: a type and a description, copyable, and formatted for
 * logs as three lines.
 */
namespace Assets.modules.ServerApi
{
    public class ServerApiError
    {
        public string Type { get; private set; }
        public string Description { get; private set; }

        public ServerApiError(string type, string description)
        {
            Type = type;
            Description = description;
        }

        /// <summary>
        /// Copies both strings from another error; the source must be non-null.
        /// </summary>
        public ServerApiError(ServerApiError srcError)
        {
            Type = srcError.Type;
            Description = srcError.Description;
        }

        public override string ToString()
        {
            return string.Format
            (
                "Server API Error\ntype:{0}\ndescription:{1}",
                Type,
                Description
            );          
        }
    }
}
