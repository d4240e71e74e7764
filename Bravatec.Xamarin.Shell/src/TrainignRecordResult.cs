/*
 * Wraps one settable string property as a plain data holder without any logic.
 */
namespace Bravatec.Xamarin.Shell
{
    internal  class TrainignRecordResult
    {
        public string  Column1 { get; set; }
    }
}
