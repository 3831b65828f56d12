// Stand-in for Prism's logging types (Microsoft.Practices.Prism.Logging), which no registry here
// serves. Written from their callers in DeliveryCore: only the members that they use.
namespace Microsoft.Practices.Prism.Logging
{
    public enum Category
    {
        Debug
    }

    public enum Priority
    {
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}
