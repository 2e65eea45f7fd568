/*
 * Interface declaring a single parameterless SetResourceCulture method for classes to implement.
 */
namespace ManagerCenter.Data
{
    public interface ISetResourceCulture
    {
        void SetResourceCulture();
       
    }
}
