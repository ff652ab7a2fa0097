/*
 * Checks a client's reCAPTCHA token by posting it with the configured secret as a form to the
 * verify endpoint and returning that answer's success flag.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Newtonsoft.Json.Linq;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Verifies a reCAPTCHA token with the verify endpoint that the settings Captcha:VerifyUrl and
    /// Captcha:Secret name.
    /// </summary>
    public class CaptchaManager : ICaptchaManager
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfiguration _configuration;

        public CaptchaManager(IHttpClientFactory httpClientFactory, IConfiguration configuration)
        {
            _httpClientFactory = httpClientFactory;
            _configuration = configuration;
        }

        public GenericResponse<bool> Control(string? recaptchaToken)
        {
            var res = new GenericResponse<bool>();
            // A missing or blank token is refused without calling the endpoint.
            if (string.IsNullOrWhiteSpace(recaptchaToken))
            {
                res.message = "Captcha bulunamadı";
                return res;
            }

            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["secret"] = _configuration["Captcha:Secret"],
                ["response"] = recaptchaToken
            });
            // The method is synchronous, so it waits on the post and the body read with .Result.
            var answer = _httpClientFactory.CreateClient().PostAsync(_configuration["Captcha:VerifyUrl"], content).Result;
            // The endpoint's "success" value is copied into both success and data.
            res.success = res.data = JObject.Parse(answer.Content.ReadAsStringAsync().Result).Value<bool>("success");
            return res;
        }
    }
}
