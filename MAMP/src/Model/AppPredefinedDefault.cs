/*
 * Declares an empty model class that holds no data and does nothing.
 */
namespace MAMP.Model
{
    public class AppPredefinedDefault
    {
    }
}
