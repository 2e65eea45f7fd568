/*
 * Attribute that tags an enum member with an alarm event name, stored both as the
 * DescriptionAttribute text and in Mark, which ToString also returns.
 */
using System.ComponentModel;

namespace ManagerCenter.Data
{
    public class AgAlarmEventNameAttribute : DescriptionAttribute
    {
        private string _Mark;
        public string Mark
        {
            get { return _Mark; }
        }
        public AgAlarmEventNameAttribute(string mark)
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
