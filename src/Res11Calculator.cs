using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DHI.Mike1D.Generic;
using DHI.Mike1D.ResultDataAccess;

namespace DHI.Discharge.Engine
{
    /// <summary>
    /// A class to estimate discharge along the yz cross section line from 1D result files. 
    /// </summary>
    public class Res11Calculator
    {
        private FileInfo _resultFile;
        private DateTime _startTimestep;
        private DateTime _endTimestep;

        public Res11Calculator(DateTime from, DateTime to, FileInfo resultFile)
        {
            _startTimestep = from;
            _endTimestep = to;
            _resultFile = resultFile;
        }

        /// <summary>
        /// Extract 1D discharge timeseries along the yz cross section cutlines (created by user) from  
        /// entire result file and save as separate dfs0 file. 
        /// </summary>
        /// <param name="crossSectionLine"> cross section line which contains polyline data</param>
        public void Run(List<DischargeLine> crossSectionLine)
        {
            // A load failure is logged and the 1D part is left out, so no line gets a series from
            // incomplete data.
            IResultData data1d = new ResultData();
            data1d.Connection = Connection.Create(_resultFile.FullName);
            Diagnostics diag = new Diagnostics();
            data1d.Load(diag);

            if (diag.ErrorCountRecursive > 0)
            {
                SingletonLogger.Instance.Error("ERROR: result file " + _resultFile.FullName +" could not be loaded ");
                return;
            }

            // One new folder per run, so output from repeated runs under the temp folder does not
            // overwrite earlier files.
            string guid = Guid.NewGuid().ToString(); 

            foreach (var item in crossSectionLine)
            {
                // Lines marked invalid earlier are skipped and produce no file.
                if (item.IsValid)
                { 
                FileInfo newfile = new FileInfo(Path.Combine(Calculator.TEMPFOLDER, "res11", guid,
                    item.Name + "_1D.dfs0"));
               
                // start intializing the intepolated timeseries lists 
                item.Flow1D = new Timeseries(newfile, Timeseries.TimeseriesType.Standard);
                // Time steps are set before crossings are added so the crossing values line up
                // with the full result time axis.
                item.Flow1D.SetTimesteps(data1d.TimesList.ToList());

                // find the crossings
                item.Add1DCrossings(data1d);
                                 
                // assigns the dates to valid 1D discharge lines
                item.Flow1D.SetSubset(_startTimestep, _endTimestep);

                // save 1D data in dfs0 files
                if (item.HasValid1D)
                { newfile.Directory.Create(); item.Flow1D.Save(string.Empty, false); }
                }
            }
        }
    }
}
