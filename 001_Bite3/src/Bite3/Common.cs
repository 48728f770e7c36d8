/*
 * Shared enums for system state and measurement units, plus a name and description pair for
 * culture options.
 */
namespace Bite3
{
    public enum enuSystemState
    {
        Idle = 1,
        Testing = 2,
        Initializing = 4,
        Updating = 5,
        FatalError = 99
    }

    public enum enuUnits
    {
        None = 0,
        mOhms = 1,
        Volts = 2,
        Amps = 3,
    }

    public struct stCultureOptions
    {
        public string Name;
        public string Description;
    }
}
