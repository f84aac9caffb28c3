/*
 * Calls the Vision desktop COM object late-bound through reflection and returns its string
 * results. Both public calls build an argument array and pass it to a shared invoke helper, along
 * with a ParameterModifier marking which slots are by reference. The result is then read from the
 * array's last slot, which the call fills. Each instance creates one service header id at
 * construction and sends it with every InvokeService call.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class VisionComWrapper : IVisionComWrapper
    {
        /// <summary>
        /// The progId of the COM object
        /// </summary>
        public const string ProgId = "DesktopApi.DesktopApi";
        private readonly object _comObject;
        private readonly IVisionLogger _logger;

        /// <summary>
        /// One parameter, passed by reference so the COM call can write its result back into slot
        /// 0.
        /// </summary>
        private static readonly ParameterModifier _boolArrayParameterModifier = new ParameterModifier(1)
        {
            [0] = true // Last value is ref type.
        };

        /// <summary>
        /// Five parameters. Slots 3 and 4 (service parameters and the trailing result slot) are by
        /// reference, so the COM call can write them back.
        /// </summary>
        private static readonly ParameterModifier _arrayFiveParameterModifier = new ParameterModifier(5)
        {
            [0] = false, [1] = false, [2] = false, [3] = true, [4] = true
        };

        /// <summary>
        /// Created once per wrapper, so every InvokeService call from the same instance carries the
        /// same header id.
        /// </summary>
        private readonly string _serviceHeaderId;

        public VisionComWrapper(object comObject, IVisionLogger logger)
        {
            _comObject = comObject;
            _logger = logger;
            _serviceHeaderId = Guid.NewGuid().ToString();
        }

        public string GetServiceProperties()
        {
            // Array types are by ref so we need to use that in the invocations.
            var visionResult = new object[1];

            const BindingFlags flags = BindingFlags.InvokeMethod;
            _logger.LogOnce("Calling Vision: comObjectMethodName={methodName}", ComObjectMethodNames.GetServiceProperties);

            // If the invocation throws, the helper logs and swallows the exception, so slot 0
            // stays null and null is returned.
            _InvokeMemberOnComObject(ComObjectMethodNames.GetServiceProperties, flags, visionResult,
                _boolArrayParameterModifier);

            return _GetResult(visionResult);
        }

        public string InvokeService(string methodName, string serviceVersion, string serviceParams)
        {
            // Array types are by ref so we need to use that in the invocations.
            var invokeServiceResults = new object[]
                {methodName, serviceVersion, _GetServiceHeader(_serviceHeaderId), serviceParams, null};
            
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Public
                                       | BindingFlags.NonPublic | BindingFlags.Instance
                                       | BindingFlags.InvokeMethod;
            _logger.LogOnce("Calling Vision: comObjectMethodName={comObjectMethodName} methodName={methodName}", ComObjectMethodNames.InvokeServices, methodName);

            // The arguments are, in order: method name, version, header XML, parameters, and a
            // null slot that receives the result. _GetResult reads that last slot, which is still
            // null if the call failed.
            _InvokeMemberOnComObject(ComObjectMethodNames.InvokeServices, flags, invokeServiceResults,
                _arrayFiveParameterModifier);
            
            return _GetResult(invokeServiceResults);
        }

        private static string _GetResult(object[] array)
        {
            return (string) array.LastOrDefault();
        }

        private string _GetServiceHeader(string id)
        {
            return $"<serviceHeader><id>{id}</id></serviceHeader>";
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch below also see corrupted-state
        /// exceptions from native COM code, such as access violations, under .NET Framework. All
        /// exceptions are logged and not rethrown, so callers see only an unfilled result slot.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void _InvokeMemberOnComObject(ComObjectMethodNames objectMethodName, BindingFlags invokeAttr,
            object[] array,
            ParameterModifier modifier)
        {
            try
            {
                _comObject.GetType().InvokeMember(objectMethodName.GetDescription()
                    , invokeAttr
                    , null
                    , _comObject
                    , array
                    , new[] {modifier}
                    , null
                    , null);
            }
            catch (Exception e)
            {
                _logger.LogOnce(e, "Vision: Exception in _InvokeMemberOnComObject for {methodName}", objectMethodName);
            }
        }

        private enum ComObjectMethodNames
        {
            [EnumDescription("InvokeService")] InvokeServices,
            [EnumDescription("GetServiceProperties")] GetServiceProperties
        }
    }

    public interface IVisionComWrapper
    {
        string GetServiceProperties();

        string InvokeService(string methodName, string serviceVersion, string serviceParams);
    }
}
