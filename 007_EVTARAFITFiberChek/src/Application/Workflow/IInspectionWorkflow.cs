/*
 * Base contract for inspection workflows. It is both a workflow and loadable, exposes an MPC
 * selector, and lets callers check for the home state, move to it, and be told when it is entered.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface IInspectionWorkflow : IWorkflow, INotifyPropertyChanged, ILoadable
    {
        IMPCSelector MPCSelector { get; }
        bool IsInHomeState { get; }
        void GoToHomeState();

        event EventHandler EnteredHomeState;
    }
}
