/*
 * Method-only marker attribute carrying an IgnoreDuplicate flag, false unless set, applied at most
 * once per method.
 */
using System;

namespace AlviMex
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SyncMethodAttribute : Attribute
    {
        public bool IgnoreDuplicate { get; }
        public SyncMethodAttribute(bool ignoreDuplicate = false)
        {
            IgnoreDuplicate = ignoreDuplicate;
        }
    }
}
