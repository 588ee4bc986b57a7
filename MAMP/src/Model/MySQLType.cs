/*
 * An enum naming two MySQL kinds, with explicit values 0 and 1.
 */
namespace MAMP.Model
{
    public enum MySQLType
    {
        MySQLType56 = 0,
        MySQLType57_and_57APD = 1
    }
}
