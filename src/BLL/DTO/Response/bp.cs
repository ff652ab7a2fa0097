namespace Dashboard.Backend.BLL.DTO.Response
{
    /// <summary>The answer of /auth/refresh: <c>{ "accessToken": ... }</c>.</summary>
    public class bp<T>
    {
        public bp(T accessToken)
        {
            this.accessToken = accessToken;
        }

        public T accessToken { get; }
    }
}
