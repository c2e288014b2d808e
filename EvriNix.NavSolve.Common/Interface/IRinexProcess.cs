/*
 * Process step whose working folder can be set but never read back.
 */
namespace EvriNix.NavSolve.Common.Interface;

public interface IRinexProcess : INAVSolveProcess
{
    string CurrentWorkingFolder { set; }
}
