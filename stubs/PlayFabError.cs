// Stand-in for PlayFab's SDK type PlayFabError (the error handed to a failed call's callback).
namespace PlayFab
{
    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public string ErrorMessage;

        public string GenerateErrorReport() => HttpStatus + " " + HttpCode + ": " + ErrorMessage;
    }
}
