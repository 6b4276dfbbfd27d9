/*
 * Maps each single-easing id byte to the qualified name of the method that SingleEasing dispatches
 * to for it. Ids that are missing here still reach SingleEasing's default branch, which returns
 * the time unchanged.
 */
using System.Collections.Generic;
using TweenDotsGen.Generator;
namespace TweenDotsGen.Generator
{
    public static class EditorSingleEasingByteToNameConverter
    {
        public static readonly Dictionary<byte, string> ByteToStrDictionary = new Dictionary<byte,string>()
        {
            {TweenSingleEasing.TweenDotsGenTweenBaseEasingDeclarationsEaseIn, "TweenDotsGen.TweenBaseEasingDeclarations.EaseIn"},
            {TweenSingleEasing.TweenDotsGenTweenBaseEasingDeclarationsEaseOut, "TweenDotsGen.TweenBaseEasingDeclarations.EaseOut"},
            {TweenSingleEasing.TweenDotsGenTweenBaseEasingDeclarationsEaseOut3, "TweenDotsGen.TweenBaseEasingDeclarations.EaseOut3"},
        };
    }
}
