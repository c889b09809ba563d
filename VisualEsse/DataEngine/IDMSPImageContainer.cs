/*
 * Declares a type that exposes a DMSPImage through a read-only property.
 */
using VisualEsse.DataEngine;

namespace VisualEsse.DataEngine
{
    public interface IDMSPImageContainer
    {
        DMSPImage DMSPImage { get; }
    }
}
