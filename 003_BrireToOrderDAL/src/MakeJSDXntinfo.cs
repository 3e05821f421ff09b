using Com.Oradb.Operator;

namespace BrireTo.Order.DAL
{
    public class MakeJSDXntinfo
    {
    }
}
