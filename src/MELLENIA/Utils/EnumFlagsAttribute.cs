/*
 * A Unity PropertyAttribute with no fields; applying it adds only its type.
 */
using UnityEngine;

namespace MELLENIA.Utils
{
    public class EnumFlagsAttribute : PropertyAttribute
    {
        public EnumFlagsAttribute() { }
    }
}
