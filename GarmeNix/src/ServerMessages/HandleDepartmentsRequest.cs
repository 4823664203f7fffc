/*
 * Builds Departement objects from server rows and appends them to the shared DepartmentsBuffer.
 */
using System;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    
    class HandleDepartmentsRequest : ServerResult
    {
        
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            foreach (var c in ProcessParameters)
            {
                // Each row holds id, name and branch flag, separated by the literal "R,@". A
                // branch flag of "1" sets IsBranch and any other value clears it.
                var DepartmentData = c.Split(new string[] { "R,@" }, StringSplitOptions.None);
                Departement dap = new Departement();

                dap.ID = long.Parse(DepartmentData[0]);
                dap.Name = DepartmentData[1];
                dap.IsBranch = DepartmentData[2] == "1";

                // Rows are appended without clearing or duplicate checks. A row that fails to
                // parse throws out of the loop, and the rows before it stay added.
                VertexAppManager.Instance.DataBuffer.DepartmentsBuffer.Add(dap);

            }
        }
    }
}
