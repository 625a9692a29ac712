/*
 * Reference-type flag holder. Outside code reads Initialized, while only this assembly can change
 * it from the startValue it was given.
 */
namespace SELRONIX.LicenseManager.Common
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class InitializedWrapper
    {
        public InitializedWrapper(bool startValue = false)
        {
            Initialized = startValue;
        }

        public bool Initialized { get; internal set; }
    }
}
