/*
 * Declares an empty model class with no members and no behavior.
 */
namespace MAMP.Model
{
    public class ApacheModule
    {
    }
}
