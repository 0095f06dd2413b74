/*
 * Declares one operation: opening a file given its name.
 */
namespace Jasta
{
    public interface IMRUClient
    {
        void OpenMRUFile(string fileName);
    }
}
