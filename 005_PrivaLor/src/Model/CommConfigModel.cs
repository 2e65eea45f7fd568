/*
 * Holds a list of open port numbers together with a single name for them.
 */
using System.Collections.Generic;

namespace PrivaLor.Model
{
    public class CommConfigModel
    {
        public List<int> OpenPorts
        { get; set;}

        public string OpenPortName { get; set; }
    }
}
