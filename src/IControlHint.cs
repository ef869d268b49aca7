/*
 * Contract for a control that exposes a read-only hint string.
 */
using System;

namespace DevExpress.EasyTest.Framework
{
    public interface IControlHint
    {
        String Hint { get; }
    }
}
