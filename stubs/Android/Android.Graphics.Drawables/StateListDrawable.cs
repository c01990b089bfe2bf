// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics.Drawables
{
    /// <summary>A drawable per view state; drawing does nothing, so only the states are kept.</summary>
    public class StateListDrawable : Drawable
    {
        private readonly System.Collections.Generic.List<int[]> _states = new System.Collections.Generic.List<int[]>();

        public void AddState(int[] stateSet, Drawable drawable)
        {
            _states.Add(stateSet);
        }
    }
}
