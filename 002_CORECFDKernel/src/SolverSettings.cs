/*
 * Holds the run settings for a CFD case: the solver, the turbulence model or wind standard, the
 * time stepping, the write-out settings and the processor count. Three of the constructors route
 * through the one that sets the time and run values. The turbulence-model and wind-standard
 * overloads each add one extra field on top of it.
 */
using System;

namespace CORE.CFD.Kernel
{
    [Serializable]
    public class SolverSettings
    {

        /// <summary>
        /// Application, TurbulenceModel and WindEngineeringStandard are each filled by a different
        /// constructor, and any of them can be left unset.
        /// </summary>
        private Utilities.Solver _application;

        private Utilities.TurbulenceModel _turbModel;
        private double _endTime;
        private double _OFversion;
        private double _deltaT;
        private double _writeInterval;
        private int _purgeWrite;
        private int _nrProcessors;
        private string _windEngineeringStandard;

        public Utilities.Solver Application
        {
            get => _application;
            set => _application = value;
        }

        public Utilities.TurbulenceModel TurbulenceModel
        {
            get => _turbModel;
            set => _turbModel = value;
        }

        public string WindEngineeringStandard
        {
            get => _windEngineeringStandard;
            set => _windEngineeringStandard = value;
        }

        public double EndTime
        {
            get => _endTime;
            set => _endTime = value;
        }

        public double OFversion
        {
            get => _OFversion;
            set => _OFversion = value;
        }

        public double DeltaT
        {
            get => _deltaT;
            set => _deltaT = value;
        }

        public double WriteInterval
        {
            get => _writeInterval;
            set => _writeInterval = value;
        }

        public int PurgeWrite
        {
            get => _purgeWrite;
            set => _purgeWrite = value;
        }

        public int NrProcessors
        {
            get => _nrProcessors;
            set => _nrProcessors = value;
        }
        //constructors
        public SolverSettings() { }

        /// <summary>
        /// Defaults when the optional arguments are left out: end time 2000, time step 1, write
        /// interval 100, purge 3 and 36 processors. This overload leaves the turbulence model at
        /// its enum default, kEpsilon, and the wind standard null.
        /// </summary>
        public SolverSettings(Utilities.Solver application, double OFversion, double endTime = 2000, double deltaT = 1, double writeInterval = 100,
             int purgeWrite = 3, int nrProcessors = 36)
        {
            _application = application;
            _endTime = endTime;
            _OFversion = OFversion;
            _deltaT = deltaT;
            _writeInterval = writeInterval;
            _purgeWrite = purgeWrite;
            _nrProcessors = nrProcessors;
        }

        /// <summary>
        /// Runs the base overload first, then adds the turbulence model. The wind standard stays
        /// null.
        /// </summary>
        public SolverSettings(Utilities.Solver application, Utilities.TurbulenceModel turbulenceModel, double OFversion, double endTime = 2000, double deltaT = 1, double writeInterval = 100,
             int purgeWrite = 3, int nrProcessors = 36) : this(application, OFversion, endTime, deltaT, writeInterval, purgeWrite, nrProcessors)
        {
            _turbModel = turbulenceModel;
        }


        /// <summary>
        /// Runs the base overload first, then adds the wind standard. The turbulence model stays at
        /// kEpsilon.
        /// </summary>
        public SolverSettings(Utilities.Solver application, string windStandard, double OFversion, double endTime = 2000, double deltaT = 1, double writeInterval = 100,
             int purgeWrite = 3, int nrProcessors = 36) : this(application, OFversion, endTime, deltaT, writeInterval, purgeWrite, nrProcessors)
        {
            _windEngineeringStandard = windStandard;
        }



    }
}
