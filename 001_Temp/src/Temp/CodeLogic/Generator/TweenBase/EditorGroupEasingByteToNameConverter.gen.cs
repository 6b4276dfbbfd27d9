/*
 * Maps each group-easing id to the qualified name of the method that GroupEasing calls for it. A
 * duplicate key would make the initializer throw when the class is initialized.
 */
using System.Collections.Generic;
using TweenDotsGen.Generator;
namespace TweenDotsGen.Generator
{
    public static class EditorGroupEasingByteToNameConverter
    {
        public static readonly Dictionary<byte, string> ByteToStrDictionary = new Dictionary<byte,string>()
        {
            {TweenGroupEasing.TweenDotsGenTweenBaseGroupEasingClassLinear, "TweenDotsGen.TweenBaseGroupEasingClass.Linear"},
            {TweenGroupEasing.TweenDotsGenTweenBaseGroupEasingClassLinear2, "TweenDotsGen.TweenBaseGroupEasingClass.Linear2"},
        };
    }
}
