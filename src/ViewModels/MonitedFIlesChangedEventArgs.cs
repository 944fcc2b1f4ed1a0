/*
 * Carries no data; raising it signals only that the set of monitored files may have changed.
 */
using System;
using FileJuggler.ViewModels;

namespace FileJuggler.ViewModels
{
    public class MonitedFilesChangedEventArgs : EventArgs
    {
        public MonitedFilesChangedEventArgs()
        {
        }
    }
}
