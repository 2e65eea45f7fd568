/*
 * Plain data holder with three text properties and no behavior.
 */
namespace PrivaLor.Model
{
    public class UpdateConfigModel
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Example { get; set; }
    }
}
