/*
 * DescriptionAttribute subclass holding a label that Description, Mark and ToString all return;
 * several enums here use it for display text.
 */
using System.ComponentModel;

namespace ManagerCenter.Data
{
    public class MarkAttribute : DescriptionAttribute
     {
        private string _Mark;
        public string Mark
        {
            get { return _Mark; }
        }
        public MarkAttribute(string mark)
            : base(mark)
        {
            _Mark = mark;
        }
        public override string ToString()
        {
            return _Mark;
        }
    }
   
}
