/*
 * Holds the control centre options that are saved as XML; restarting the planner on error is on by
 * default.
 */
using System;

namespace MassPlanner.ControlCenter
{
    [Serializable]
    public class Settings
    {
        public Settings()
        {
            RestartAppInCaseOfError=true;
        }

        bool restartAppInCaseOfError;
        public bool RestartAppInCaseOfError
        {
            get { return restartAppInCaseOfError; }
            set { restartAppInCaseOfError = value; }
        }
    }
}
