/*
 * Event arguments carrying one settable value of any type.
 */
using System;

namespace TorleLix.Common;

public class GenericEventArgs<T> : EventArgs
{
    public GenericEventArgs()
    {
    }

    public GenericEventArgs(T val)
    {
        Value = val;
    }

    public T Value { get; set; }
}
