/*
 * Internal process step that also yields SpaceTimeSearchParameters through GetTimesAndPositions.
 */
using EvriNix.BaseStationUtilities;

namespace EvriNix.NavSolve.Common.Interface;
internal interface IXCOMToGPSProcess : INAVSolveProcess
{
    SpaceTimeSearchParameters GetTimesAndPositions();
}
