
/*
 * A class with no members; JsdMakeManual hands it to B2CMakeJSDOneXNT as the procedure's parameter
 * object.
 */
namespace BrireTo.Order.DAL
{
    public class MakeJSDXntinfo
    {
    }
}
