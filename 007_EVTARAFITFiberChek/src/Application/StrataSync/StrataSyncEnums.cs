namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
}
