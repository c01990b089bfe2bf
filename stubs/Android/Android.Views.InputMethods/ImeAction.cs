// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }
}
