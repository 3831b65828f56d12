/*
 * Declares the contract for listing, loading, saving and removing delivery user records, with each
 * single record keyed by a mobile string.
 */
using System.Collections.ObjectModel;
using StockTraderRI.Infrastructure.Models;

namespace com.rentalia.Modules.DeliveryCore.Interfaces
{
    public interface IDeliveryUserService
    {
        ObservableCollection<DeliveryUserInfo> FillDeliveryUsers();
        DeliveryUserInfo LoadDeliveryUser(string mobile);
        void SaveDeliveryUser(DeliveryUserInfo user);

        void RemoveDeliveryUser(string mobile);
    }
}
