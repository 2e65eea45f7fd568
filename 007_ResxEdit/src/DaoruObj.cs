/*
 * Carries one imported entry: a key with per-language values and notes sharing one index.
 */
using System.Collections.Generic;

namespace ResxEdit
{
    public class DaoruObj
    {
        public string ID { get; set; }
        public List<string> Lang { get; set; }
        public List<string> Note { get; set; }
    }
}
