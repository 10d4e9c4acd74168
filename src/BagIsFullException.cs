/*
 * Exception with no members of its own beyond a parameterless constructor.
 */
using System;

namespace TorleLix.Common;
[Serializable]
public class BagIsFullException : Exception
{
    public BagIsFullException()
    {
    }
}
