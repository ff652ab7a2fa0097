/*
 * Builds a Bearer Authorization header value around the given token.
 */
using System.Net.Http.Headers;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class AuthHeaderHelper
    {
        public static AuthenticationHeaderValue Bearer(string token) => new("Bearer", token);
    }
}
