/*
 * Declares an empty class whose constructor does no work.
 */
namespace com.rentalia.Modules.DeliveryCore
{
    public class DeliveryCoreModule
    {
        public DeliveryCoreModule()
        {
        }
    }
}
