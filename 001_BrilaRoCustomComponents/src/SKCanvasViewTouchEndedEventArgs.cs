/*
 * Event arguments that pass a list of SkiaSharp points to handlers; the constructor stores the
 * given list itself, not a copy.
 */
using System;
using System.Collections.Generic;

using SkiaSharp;

namespace BrilaRo.CustomComponents
{
    public class SKCanvasViewTouchEndedEventArgs : EventArgs
    {
        public List<SKPoint> MapFreedrawSKPoints { get; set; }
        public SKCanvasViewTouchEndedEventArgs(List<SKPoint> mapFreedrawSKPoints)
        {
            MapFreedrawSKPoints = mapFreedrawSKPoints;
        }
    }
}
