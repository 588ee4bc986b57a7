/*
 * Declares an empty model class; it has no fields, properties or methods.
 */
namespace MAMP.Model
{
    public class ModelPHPdata
    {
    }
}
