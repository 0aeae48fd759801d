/*
 * An empty class with only a parameterless constructor.
 */
using System.Net.Sockets;
using POSServer;
using Microsoft.Win32;
using CommonClasses.JsonDTO;
using comm.ClassesExtension;
using CommonClasses;
using CommonClasses.Const;
using CommonClasses.Consts;
using Serilog;

namespace CommonClasses
{
    class OperationSystem
    {
        public OperationSystem()
        {
        }
    }
}
