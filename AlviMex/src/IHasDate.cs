/*
 * Contract for any type exposing a readable and writable Date value.
 */
using System;

namespace AlviMex
{
    public interface IHasDate
    {
        DateTime Date { get; set; }
    }
}
