/*
 * Attribute that tags an enum member with an alarm event code, kept both as the
 * DescriptionAttribute text and in Mark; the int constructor stores its decimal string, so
 * AgAlarmEvent(3) reads back as "3".
 */
using System.ComponentModel;

namespace ManagerCenter.Data
{
    public class AgAlarmEventAttribute : DescriptionAttribute
    {
        private string _Mark;
        public string Mark
        {
            get { return _Mark; }
        }
        public AgAlarmEventAttribute(string mark)
            : base(mark)
        {
            _Mark = mark;
        }
        public AgAlarmEventAttribute(int mark)
            : base(mark.ToString())
        {
            _Mark = mark.ToString();
        }
        public override string ToString()
        {
            return _Mark;
        }
    }
}
