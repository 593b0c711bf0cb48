using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Used to describe Module 30 Functions.
    /// </summary>
    [Serializable]
    public class FunctionDescriptor : IFunctionDescriptor, IParameterDescriptor
    {
        /// <summary>
        /// A public static mutable field shared by every instance.
        /// </summary>
        public static int ReadyValue;

        /// <summary>
        /// The name of the invokeParameter.
        /// </summary>
        private ParameterName _name;

        /// <summary>
        /// The descriptor for the parameter that is written to cause this function to execute.
        /// </summary>
        private ParameterDescriptor _invokeParameterDescriptor;

        /// <summary>
        /// The descriptor for the optional parameter that indicates whether or not this function is permissive.
        /// </summary>
        private PermissiveDescriptor _permissiveDescriptor;

        /// <summary>
        /// This is the DWORD value that the device must see written to the <see cref="_invokeParameterDescriptor"/>
        /// parameter to cause the function to execute.
        /// </summary>
        private UInt32 _invokeValue;

        /// <summary>
        /// Message displayed to the user that must be confirmed before invoking the function.
        /// </summary>
        private string _confirmationMessage;

        /// <summary>
        /// Parses the specified function node, and adds the resulting <see cref="FunctionDescriptor"/> to
        /// the provided <see cref="Hashtable"/> if there are no errors.
        /// </summary>
        /// <param name="schemaVersion">The SID file schema version.</param>
        /// <param name="functionNode">The function node.</param>
        /// <param name="functionDescriptors">The function descriptors hash table.</param>
        public static void Parse(int schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            // Only FormatException is swallowed, so a malformed function is traced and skipped. A
            // duplicate Name still throws ArgumentException from Hashtable.Add and stops the
            // caller.
            try
            {
                FunctionDescriptor functionDescriptor = new FunctionDescriptor(schemaVersion, functionNode);
                functionDescriptors.Add(functionDescriptor.Name, functionDescriptor);
            }
            catch (FormatException e)
            {
                System.Diagnostics.Trace.WriteLine("FormatException in FunctionDescriptor: "+e.Message); 
            }
        }

        private ICollection<ParameterDescriptor> _parameterDescriptors = new List<ParameterDescriptor>();
       
        private Dictionary<int, string> _errorMessages = new Dictionary<int, string>(); 

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionDescriptor" /> class.
        /// </summary>
        /// <param name="schemaVersion">The SID file schema version.</param>
        /// <param name="functionNode">The function node.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public FunctionDescriptor(int schemaVersion, XmlNode functionNode)
        {
            Hashtable invokeParams = new Hashtable();
            Hashtable parameters = new Hashtable();

            // Attributes are read in document order. A trace written before "Name" has been read
            // shows an empty name.
            foreach (XmlNode attribute in functionNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(attribute.Value);
                }
                else if (attribute.Name.Equals("InvokeValue"))
                {
                    // XmlConvert throws FormatException or OverflowException on non-numeric or
                    // out-of-range text. Only the first of these is caught by Parse.
                    _invokeValue = XmlConvert.ToUInt32(attribute.Value);
                }
                else if (attribute.Name.Equals("ConfirmationMessage"))
                {
                    _confirmationMessage = attribute.Value;
                }
                else if (attribute.Name.Equals("MessageFormat"))
                {
                    // Do nothing, just don't write the warning
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", attribute.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if (node.Name.Equals("InvokeDataItem"))
                {
                    // The trailing true and the null arguments are passed to DataItemParser as
                    // given. Invoke items go into their own table so that they stay apart from
                    // ordinary parameters.
                    new DataItemParser(schemaVersion, node, null, invokeParams, null, true).ParseDataItem();
                }
                else if (node.Name.Equals("ParameterDataItem"))
                {
                    new DataItemParser(schemaVersion, node, null, parameters, null, true).ParseDataItem();
                }
                else if (node.Name.Equals("ErrorMessage"))
                {
                    ParseErrorMessage(node);
                }
                else if (node.Name.Equals("Permissive"))
                {
                    _permissiveDescriptor = PermissiveDescriptor.Parse(node);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Unexpected child node ({0}) in Function ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }

            // A function needs a name, at least one invoke data item, and a non-zero invoke value.
            // Zero is treated as missing, so it can never be used as an invoke value.
            if ((_name == null) || (invokeParams.Count < 1) || (_invokeValue == 0))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name));
            }

            //Function should only have one invoke param
            IEnumerator invokeParamsEnumerator = invokeParams.Values.GetEnumerator();
            // Only the first invoke item in Hashtable enumeration order is used. That order is not
            // document order, so extra invoke items make the choice unpredictable.
            invokeParamsEnumerator.MoveNext();
            _invokeParameterDescriptor = ((ParameterDescriptor)invokeParamsEnumerator.Current);
            // The invoke value is a UInt32, so the invoke parameter must be an integer type.
            if (!(_invokeParameterDescriptor.DataTypeDescriptor is IntegerDescriptor))
            {
                throw new FormatException(string.Format("Invalid invoke parameter data type in function {0} in SID file.", _name));
            }

            foreach (var param in parameters.Values)
            {
                // Order follows Hashtable enumeration, not the order in the file.
                _parameterDescriptors.Add((ParameterDescriptor)param);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionDescriptor" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="invokeParameterDescriptor">The invoke parameter descriptor.</param>
        /// <param name="invokeValue">The invoke value.</param>
        /// <param name="parameterDescriptors">The parameter descriptors.</param>
        /// <param name="errorMessages">The error messages.</param>
        /// <param name="confirmationMessage">The confirmation message.</param>
        public FunctionDescriptor(string name, ParameterDescriptor invokeParameterDescriptor, UInt32 invokeValue, ICollection<ParameterDescriptor> parameterDescriptors, Dictionary<int, string> errorMessages, string confirmationMessage)
        {
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
            _invokeValue = invokeValue;
            _confirmationMessage = confirmationMessage;
            // Null collections keep the empty defaults, so ParameterDescriptors and ErrorMessages
            // are never null. Non-null collections are kept by reference, not copied.
            if (parameterDescriptors != null)
            {
                _parameterDescriptors = parameterDescriptors;
            }
            if (errorMessages != null)
            {
                _errorMessages = errorMessages;
            }
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        public ParameterName Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Returns the descriptor for the parameter that is written to cause this function to execute.
        /// </summary>
        public ParameterDescriptor InvokeParameterDescriptor { get { return _invokeParameterDescriptor; } }

        /// <summary>
        /// Returns the descriptor for the optional parameter that indicates whether or not this function is permissive.
        /// </summary>
        public PermissiveDescriptor PermissiveDescriptor { get { return _permissiveDescriptor; } }

        /// <summary>
        /// Gets the invoke value.
        /// </summary>
        /// <remarks>
        /// This is the DWORD value that the device must see written to the <see cref="InvokeParameterDescriptor"/>
        /// parameter to cause the function to execute.
        /// </remarks>
        public UInt32 InvokeValue { get { return _invokeValue; } }

        /// <summary>
        /// Returns a collection of descriptors for the parameters belonging to this function.
        /// </summary>
        public ICollection<ParameterDescriptor> ParameterDescriptors { get { return _parameterDescriptors; } }

        /// <summary>
        /// Returns a collection of error messages that can be displayed to the user when
        /// the associated function is not successfully invoked.
        /// </summary>
        /// <remarks>
        /// The lookup key is the value returned by the Servlink signal associated with an error encountered
        /// attempting to invoke its associated function.
        /// </remarks>
        public Dictionary<int, string> ErrorMessages { get { return _errorMessages; } }

        /// <summary>
        /// Gets a value indicating whether this operation requires user confirmation before being performed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this operation requires confirmation; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresConfirmation
        {
            get { return !string.IsNullOrWhiteSpace(_confirmationMessage); }
        }

        /// <summary>
        /// Gets the confirmation message used for this operation.
        /// </summary>
        public string ConfirmationMessage { get { return _confirmationMessage; } }

        /// <summary>
        /// Indicates whether this function can support text search parameter matching.
        /// </summary>
        /// <value><c>true</c> if text search is supported; <c>false</c> otherwise.</value>
        public bool SupportsTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether this function should be hidden from the user.
        /// </summary>
        /// <value><c>true</c> if the function should be hidden; <c>false</c> otherwise.</value>
        public bool IsHidden
        {
            get {
                // A hidden invoke parameter or any hidden function parameter hides the whole
                // function.
                if (_invokeParameterDescriptor.IsHidden)
                    return true;
                foreach (var param in _parameterDescriptors)
                {
                    if (param.IsHidden)
                        return true;
                }
                return false;
            }
        }

        internal void RemovePermissiveDescriptor()
        {
            _permissiveDescriptor = null;
        }

        private void ParseErrorMessage(XmlNode errorMessageNode)
        {
            int errorVal = 0;
            string message = null;

            foreach (XmlNode attribute in errorMessageNode.Attributes)
            {
                if (attribute.Name.Equals("Value"))
                {
                    errorVal = XmlConvert.ToInt32(attribute.Value);
                }
                else if (attribute.Name.Equals("Message"))
                {
                    message = attribute.Value;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", attribute.Name, _name), "SID Parser");
                }
            }

            // An error value of 0 is rejected, so code 0 can never carry a message. A missing
            // Message is rejected the same way, and the entry is skipped with a trace rather than
            // throwing.
            if ((message == null) || (errorVal == 0))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Invalid error message in Function ({0}) in SID file.", _name), "SID Parser");
                return;
            }

            // A repeated Value throws ArgumentException from Dictionary.Add, which escapes the
            // constructor.
            _errorMessages.Add(errorVal, message);
        }
    }
}
