/*
 * Lets remote commands read and change the working test setup: its name and, for application test
 * setups, individual DUT and test parameters addressed by name. Parameter values travel as
 * strings, so numbers are turned into text on the way in and parsed back on the way out. The
 * string and number commands share one ParameterName element. Each handler runs inside
 * ExecuteServiceCall after asserting that the workspace and the setup are ready. Handlers that
 * change something also assert idleness and then raise the matching change event through
 * SynchronizeEvent.
 */
using System;

using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using UIAdapters = Agilent.Cdf.Api.UI.UIAdapters;

using Agilent.B1500.Nls;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Session.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.RemoteControl
{
    public class SetupUISupport : BenchUISupportBase
    {
        public readonly StringDataElement SetupName;
        public readonly UIAdapters.CommandUIAction SetupNameCommand;
        public readonly UIAdapters.QueryUIAction SetupNameQuery;

        public readonly StringDataElement ParameterName;

        public readonly StringDataElement StringParameterValue;
        public readonly UIAdapters.CommandUIAction StringParameterCommand;
        public readonly UIAdapters.QueryUIAction StringParameterQuery;

        public readonly DoubleDataElement NumberParameterValue;
        public readonly UIAdapters.CommandUIAction NumberParameterCommand;
        public readonly UIAdapters.QueryUIAction NumberParameterQuery;

        #region Object Lifecycle and Delegates
        public SetupUISupport(IServiceEntry entry) : base(entry)
        {
            // SetupName serves both as the argument of the command and as the result of the query.
            SetupName = new StringDataElement("");
            SetupNameCommand = new UIAdapters.CommandUIAction(new StringSetterHandler(SetSetupName), null, SetupName);
            SetupNameQuery = new UIAdapters.QueryUIAction(new StringQueryHandler(QuerySetupName), SetupName);

            // One name element is shared as the argument of both the string and number commands
            // and queries, so a parameter is chosen the same way for either kind of value.
            ParameterName = new StringDataElement("");

            StringParameterValue = new StringDataElement("");
            StringParameterCommand = new UIAdapters.CommandUIAction(new StringParameterSetterHandler(SetStringParameter), null, ParameterName, StringParameterValue);
            StringParameterQuery = new UIAdapters.QueryUIAction(new StringParameterGetterHandler(GetStringParameter), StringParameterValue, ParameterName);

            // Number values are given a relative accuracy setting from AccuracyFactory.
            NumberParameterValue = new DoubleDataElement(0.0, AccuracyFactory.Relative(6));
            NumberParameterCommand = new UIAdapters.CommandUIAction(new NumberParameterSetterHandler(SetNumberParameter), null, ParameterName, NumberParameterValue);
            NumberParameterQuery = new UIAdapters.QueryUIAction(new NumberParameterGetterHandler(GetNumberParamter), NumberParameterValue, ParameterName);
        }
        #endregion

        #region Helper Data Types
        private delegate void    StringParameterSetterHandler(string name, string value);
        private delegate string  StringParameterGetterHandler(string name);
        private delegate void    NumberParameterSetterHandler(string name, double value);
        private delegate double  NumberParameterGetterHandler(string name);
        #endregion

        #region Support Procedures
        void SetStringParameter(string name, string value)
        {
            ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                AssertSetupReady();
                AssertIdle();

                AssignParameter(name, value);

                return null;
            });
        }

        void SetNumberParameter(string name, double value)
        {
            ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                AssertSetupReady();
                AssertIdle();

                // The double becomes text here and is parsed back by AssignNumericalParamter; 2.5
                // becomes the string 2.5 and then 2.5 again, with both steps using the current
                // culture. A number sent to a string parameter is stored as that text.
                AssignParameter(name, value.ToString());

                return null;
            });
        }

        /// <summary>
        /// Reading a parameter does not assert idleness, unlike the setters.
        /// </summary>
        string GetStringParameter(string name)
        {
            return (string)ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                AssertSetupReady();

                return GetParameter(name);
            });
        }

        double GetNumberParamter(string name)
        {
            return (double)ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                AssertSetupReady();

                double value;
                // Any parameter whose text is not a number, such as a resource name, makes this
                // query fail with NotNumericParameter.
                bool valid = double.TryParse(GetParameter(name), out value);
                if (!valid) { throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.NotNumericParameter, name); }
                return value;
            });
        }

        string QuerySetupName()
        {
            return (string)ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                AssertSetupReady();
                return Fixtures.Working.Setup.Profile.Name;
            });
        }

        void SetSetupName(string name)
        {
            ExecuteServiceCall(delegate
            {
                AssertWorkspaceReady();
                AssertSetupReady();
                AssertIdle();

                ITestSetup setup = Fixtures.Working.Setup;
                // The name is set through whichever of the three profile interfaces the profile
                // implements. For any other profile type the name is left as it is, yet the change
                // event below is still raised.
                if (setup.Profile is IPrimitiveTestSetupProfile) { (setup.Profile as IPrimitiveTestSetupProfile).Name = name; }
                else if (setup.Profile is IApplicationTestSetupProfile) { (setup.Profile as IApplicationTestSetupProfile).Name = name; }
                else if (setup.Profile is ITracerTestSetupProfile) { (setup.Profile as ITracerTestSetupProfile).Name = name; }

                // Pairs the working-setup change asserter with its syncer, just as AssignParameter
                // does with the parameter change pair.
                SynchronizeEvent(Fixtures.WorkingTestSetupChangeAsserter, Fixtures.WorkingTestSetupChangeSyncer);
                return null;
            });
        }

        string GetParameter(string name)
        {
            // Parameters exist only on application test setups, so any other kind of setup is
            // rejected.
            if (!(Fixtures.Working.Setup is IApplicationTestSetup)) { throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.ApplicationTestSetupRequired); }
            IApplicationTestSetup setup = Fixtures.Working.Setup as IApplicationTestSetup;

            string result;
            // The DUT parameters are checked first, so when both sets hold the same name the DUT
            // value is the one returned.
            if ((result = GetParameter(setup.DutParameters, name)) != null) return result;
            if ((result = GetParameter(setup.TestParameters, name)) != null) return result;
            throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.ParameterNotFound, name);
        }

        string GetParameter(IParameterSet paramset, string name)
        {
            // Returns, as text, the value of the first parameter with this name. Numeric values go
            // through ToString, resources are given by descriptor name, and strings are returned
            // as they are. Vector parameters throw. A matching parameter of none of these kinds is
            // passed over, and null means nothing matched.
            for (int i = 0; i < paramset.Count; ++ i)
            {
                IParameter param = paramset[i];
                if (param.Name != name) continue;
                if (param is INumericParameter)
                {
                    return ((param as INumericParameter).Value).ToString();
                }
                else if (param is IResourceParameter)
                {
                    return (((param as IResourceParameter).Value) as IDescriptor).Name;
                }
                else if (param is IStringParameter)
                {
                    return (param as IStringParameter).Value;
                }
                else if (param is IVectorParameter)
                {
                    throw new NotImplementedException("Vector Paramter is not supported yet.");
                }
            }
            return null;
        }

        void AssignParameter(string name, string value)
        {
            if (!(Fixtures.Working.Setup is IApplicationTestSetup)) { throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.ApplicationTestSetupRequired); }
            IApplicationTestSetup setup = Fixtures.Working.Setup as IApplicationTestSetup;

            // Because of short-circuiting, the test parameter set is searched only when the DUT
            // set had no assignable match, so a value lands in at most one set.
            if (!AssignParameter(setup.DutParameters, name, value) && !AssignParameter(setup.TestParameters, name, value))
            {
                throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.ParameterNotFound, name);
            }

            // The change event is raised only after a successful assignment, because a failed
            // lookup throws before this point.
            SynchronizeEvent(Fixtures.ParameterChangeAsserter, Fixtures.ParameterChangeSyncer);
        }

        /// <summary>
        /// Dispatches on the first parameter with the given name. The typed assigners either return
        /// true or throw, so false here means that no parameter of a handled kind had that name.
        /// </summary>
        bool AssignParameter(IParameterSet paramset, string name, string value)
        {
            for (int i = 0; i < paramset.Count; ++i)
            {
                IParameter param = paramset[i];
                if (param.Name != name) continue;
                if      (param is INumericParameter)    { return AssignNumericalParamter(param as INumericParameter, value); }
                else if (param is IResourceParameter)   { return AssignResourceParamter(param as IResourceParameter, value); }
                else if (param is IStringParameter)     { return AssignStringParameter(param as IStringParameter, value); }
                else if (param is IVectorParameter)     { return AssignVectorParamter(param as IVectorParameter, value); }
            }
            return false;
        }

        bool AssignNumericalParamter(INumericParameter param, string value)
        {
            double numeric;
            // Text that does not parse, for example abc, is rejected with NotNumericExpression
            // before the parameter is touched.
            if (!double.TryParse(value, out numeric)) { throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.NotNumericExpression, value); }
            // The parsed value is wrapped in a new QualifiedDouble that replaces the previous
            // value.
            param.Value = new QualifiedDouble(numeric);
            return true;
        }

        bool AssignResourceParamter(IResourceParameter param, string value)
        {
            IResourceDescriptor descriptor = null;
            IResourceDescriptorSet expected = param.Values;
            // The loop never breaks, so if several allowed descriptors share the name the last one
            // is chosen; a name outside the allowed set is rejected.
            for (int i = 0; i < expected.Count; ++i)
            {
                IResourceDescriptor present = expected[i];
                if (present.Name == value) { descriptor = present; }
            }

            if (descriptor == null) { throw new InstrumentException(CustomMessageResources.RemoteControlError, CustomMessageResources.NotResourceExpression, value); }
            param.Value = descriptor;
            return true;
        }

        bool AssignStringParameter(IStringParameter param, string value)
        {
            // Any string, including an empty one, is accepted without checks.
            param.Value = value;
            return true;
        }

        bool AssignVectorParamter(IVectorParameter param, string value)
        {
            throw new NotImplementedException("Vector Paramter is not supported yet.");
        }
        #endregion
    }
}
