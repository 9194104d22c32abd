namespace ASP
{
    // The application class that ASP.NET builds from Global.asax; the site has no application events.
    public class global_asax : System.Web.HttpApplication
    {
    }
}
