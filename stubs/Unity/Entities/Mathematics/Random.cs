// Stand-in for Unity.Mathematics.Random (named by project aliases only).
namespace Unity.Mathematics { public struct Random { } }
