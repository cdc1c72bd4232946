/*
 * Holds four COM ProgID constants, for deskew, rotate, despeckle and line removal; as const, their
 * values are copied into callers at compile time.
 */
using System;

namespace  Obnevio.ImportAgent.Service
{
    public static class PageFixComId
    {
        public const String DeskewProgId = "BPPageFixClient91.Deskew.1";
        public const String RotateProgId = "BPPageFixClient91.Rotate.1";
        public const String DespeckleProgId = "BPPageFixClient91.Despeckle.1";
        public const String LineRemovalProgId = "BPPageFixClient91.LineRemoval.1";
    }
}
