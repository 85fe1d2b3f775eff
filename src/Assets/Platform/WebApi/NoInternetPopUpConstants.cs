/*
 * Holds title, message and button text for two popup variants, no internet and server error, plus
 * response codes, all as compile-time constants on a struct.
 */
namespace Assets.Platform.WebApi
{
    public struct NoInternetPopUpConstants
    {
        public const string TitleNoInternet = "No Internet Connection";
        public const string TitleServerError = "Something went wrong"; 

        public const string MessageNoInternet = "We couldn’t find an internet connection, please check your connection and try again";
        public const string MessageServerError = "Please reload game";
        
        public const string ButtonNoInternet = "Try Again";
        public const string ButtonServerError = "Ok";
        
        public const int NoInternetResponseCode = 0;
        /// <summary>
        /// 408 is the HTTP Request Timeout status code.
        /// </summary>
        public const int TimeoutExceptionCode = 408;
        public const int WrongResponseCode = 99;
    }
}
