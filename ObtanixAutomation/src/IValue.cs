using System;
using Obtanix.Utility;

namespace Obtanix.Automation
{
    ///<summary> 
    ///Device value.
    ///</summary> 
    public interface IValue
    {
        ///<summary> 
        ///The last time the value was updated.
        ///</summary> 
        DateTime TimeStamp { get; }
        ///<summary> 
        ///Error message received regarding the value.
        ///</summary> 
        String ErrorMessage { get; }
    } // End IValue
} // End Obtanix.Automation
