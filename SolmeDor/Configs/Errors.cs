/*
 * Static, reassignable error texts: three are plain sentences, while FailedBody is a small HTML
 * fragment.
 */
namespace SolmeDor.Configs
{
    public class Errors
    {
        public static string BootstrapperIsNotExists = "Bootstrapper is not exists";

        public static string UnableToRunBootstrapper = "Unable to run bootstrapper, please try to restart update";

        public static string YouMustSpecifyAValidUsernameAndPassword = "You must specify a valid username and password";

        public static string FailedBody = "<html><b>Failed to get the message body</b></html>";
    }
}
