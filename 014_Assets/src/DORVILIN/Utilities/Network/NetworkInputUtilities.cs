using Unity.Mathematics;
using UnityEngine;

namespace DORVILIN.Utilities.Network
{
	public static class NetworkInputUtilities
	{
		/// <summary>
		/// Accumulated values stay inside (-2000, 2000). GetInputDelta treats any jump larger than
		/// half of this (1000) as a wrap.
		/// </summary>
		public const float InputWrapAroundValue = 2000f;

		/// <summary>
		/// Wraps the input accumulation back around zero when it reaches a sufficiently high value.
		/// This method is required instead of manually performing `input %= InputWrapAround` because this results
		/// in floating-point precision errors if the user leaves the game running long enough.
		/// </summary>
		/// <param name="input">The reference to the current input accumulation value</param>
		/// <param name="addedDelta">The amount the input accumulation should be increased by</param>
		public static void AddInputDelta(ref float input, float addedDelta)
		{
			// math.fmod keeps the sign of the dividend, so negative totals wrap toward -2000.
			// Example: 1999 + 2 gives 1.
			input = math.fmod(input + addedDelta, InputWrapAroundValue);
		}

		/// <summary>
		/// Wraps the input accumulation back around zero when it reaches a sufficiently high value.
		/// This method is required instead of manually performing `input %= InputWrapAround` because this results
		/// in floating-point precision errors if the user leaves the game running long enough.
		/// </summary>
		/// <param name="input">The reference to the current input accumulation value</param>
		/// <param name="addedDelta">The amount the input accumulation should be increased by</param>
		public static void AddInputDelta(ref float2 input, float2 addedDelta)
		{
			input = math.fmod(input + addedDelta, InputWrapAroundValue);
		}

		/// <summary>
		/// Gets the expected change in a external value accumulation equivalent.
		/// It is important to use this method instead of manually subtracting the two values because the accumulation
		/// value uses `AddInputDelta` internally to allow it to run forever (in cooperation with that method).
		/// If you manually subtract, then you will get incorrect results when the value wraps around.
		/// Note that this method supports the value wrapping forwards or backwards.
		/// </summary>
		/// <param name="currentValue">The current input value</param>
		/// <param name="previousValue">The previous input value (typically from the last tick)</param>
		/// <returns>The change between the current value and the previous value</returns>
		public static float GetInputDelta(float currentValue, float previousValue)
		{
			var delta = currentValue - previousValue;
			// Any step over 1000 is taken as a wrap, so real per-tick changes must stay below
			// 1000. Example: previous 1999, current 1 gives a raw -1998; adding 2000 yields 2.
			if (math.abs(delta) > 1000f)
				delta += math.sign(previousValue - currentValue) * InputWrapAroundValue;
			return delta;
		}

		/// <summary>
		/// Gets the expected change in a external value accumulation equivalent.
		/// It is important to use this method instead of manually subtracting the two values because the accumulation
		/// value uses `AddInputDelta` internally to allow it to run forever (in cooperation with that method).
		/// If you manually subtract, then you will get incorrect results when the value wraps around.
		/// Note that this method supports the value wrapping forwards or backwards.
		/// </summary>
		/// <param name="currentValue">The current input value</param>
		/// <param name="previousValue">The previous input value (typically from the last tick)</param>
		/// <returns>The change between the current value and the previous value</returns>
		public static float2 GetInputDelta(float2 currentValue, float2 previousValue)
		{
			var delta = currentValue - previousValue;
			// Each axis is unwrapped on its own, with the same 1000 threshold as the scalar
			// overload.
			if (math.abs(delta.x) > 1000f)
				delta.x += math.sign(previousValue.x - currentValue.x) *
				           InputWrapAroundValue;
			if (math.abs(delta.y) > 1000f)
				delta.y += math.sign(previousValue.y - currentValue.y) *
				           InputWrapAroundValue;
			return delta;
		}
	}
}
