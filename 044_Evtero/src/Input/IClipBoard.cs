/*
 * Reads and writes the clipboard's text as a single String.
 */
using System;

namespace Evtero.Input
{
    public interface IClipBoard
    {
        String GetText();

        void SetText(String text);
    }
}
