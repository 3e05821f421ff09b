/*
 * Declares the contract for getting an order number and inserting an order.
 */
using BrireTo.Order.EntifyModel;


namespace BrireTo.Order.DAL
{
    public interface IOrderDAL
    {
        int GetOrderNumber();
        bool Insert(OrderInfo aOrderInfo);
    }
}
