/*
 * Builds serializable snapshots of component types and their runnables from the generator API
 * model. The ComponentType constructor registers the type's data types and mode groups, collects
 * per-instance memories and calibration data, and creates one Runnable per runnable. It then
 * stores itself in context.componentTypes under its final name. Each Runnable gathers its
 * triggers, data and mode access points, server call points, exclusive area accesses and
 * inter-runnable variable accesses. Both constructors branch on IsAr3 and share the
 * SerializationContext, which holds registries and error reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 108
using Interop.DVGenAPILib;
using AR4 = Interop.DVGenAPILibAR4;
using System.Runtime.InteropServices;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
	public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
	{
		private partial class Runnable
		{
			/// <summary>
			/// Builds the runnable from its API object; ComponentInstance and ECUProject supply the
			/// task mapping, and component is passed through to every trigger and access point it
			/// creates.
			/// </summary>
			public Runnable(SerializationContext context, Component component, IGenRunnable Runnable, IGenComponent ComponentInstance, IGenECUProject ECUProject)
			{
				// These defaults reach every trigger when no task is mapped: a null task, order
				// index 0 and scheduleCalls 0.
				Task task = null;
				int orderIndex = 0;
				int scheduleCalls = 0;
				if (ECUProject != null)
				{
					// The task mapping is looked up only for AR3 projects, so under AR4 every
					// trigger gets the defaults above.
					if (IsAr3)
					{
						IGenTask currentTask = ECUProject.GetTaskOfRunnable(ComponentInstance, Runnable);
						if (currentTask != null)
						{
							task = Task.createTask(context, currentTask);
							orderIndex = currentTask.get_OrderIndex(ComponentInstance, Runnable);
							if (currentTask.ScheduleCalls)
							{
								// ScheduleCalls is stored as an int flag, 1 for true and 0
								// otherwise.
								scheduleCalls = 1;
							}
						}
					}
				}
				DataLayerLinkList = OLEObjectMapper.createLink((IGenItem)Runnable);
				RunnableName = Runnable.ShortName;
				Description = Runnable.Description;
				Symbol = Runnable.Symbol;
				Reentrant = Runnable.CanBeInvokedConcurrently;
				// A zero interval means none, so MinimumStartInterval stays null in that case.
				if (Runnable.MinimumStartInterval != 0)
				{
					MinimumStartInterval = new MinimumStartInterval();
					MinimumStartInterval.Time = Runnable.MinimumStartInterval;
					// GetHashCode on an int-based enum yields its numeric value, so Unit holds the
					// enum's integer.
					MinimumStartInterval.Unit = Runnable.MinimumStartIntervalUnit.GetHashCode();
				}
				IsInitRunnable = Runnable.IsInitRunnable;
				TriggerList = new List<TriggerEvent>();

				// Triggers are appended in a fixed order: init, cyclic, background (AR4 only),
				// mode switch, mode switch ack, data reception, reception error, send completion,
				// operation invocation, then call returns.
				if (IsInitRunnable)
				{
					TriggerList.Add(new InitTrigger(context, component, Runnable.ShortNameOfInitTrigger, ComponentInstance, task, orderIndex, scheduleCalls));
				}

				foreach (IGenCyclicTrigger cyclic in Runnable.GetCyclicTriggers())
				{
					CyclicTrigger cyclicTrigger = new CyclicTrigger(context, component, cyclic, ComponentInstance, task, orderIndex, scheduleCalls);
					// The context indexes cyclic triggers by short name; a later trigger with the
					// same name replaces the entry, while TriggerList keeps both.
					context.cyclicTriggers[cyclic.ShortName] = cyclicTrigger;
					TriggerList.Add(cyclicTrigger);
				}

				if (!IsAr3)
				{
					AR4.IGenRunnable ArRunnable = Runnable as AR4.IGenRunnable;
					foreach (AR4.IGenBackgroundTrigger background in ArRunnable.BackgroundTriggers)
					{
						TriggerList.Add(new BackgroundTrigger(context, component, background.ShortName, ComponentInstance, background.ModeExecutionInhibitors as IGenItemSet, task, orderIndex, scheduleCalls));
					}
				}
				foreach (IGenModeSwitchTrigger modeSwitch in Runnable.GetModeSwitchTriggers())
				{
					TriggerList.Add(new ModeSwitchTrigger(context, component, modeSwitch, task, orderIndex, scheduleCalls));
				}
				foreach (IGenModeSwitchAckTrigger modeSwitchAck in Runnable.GetModeSwitchAckTriggers())
				{
					TriggerList.Add(new ModeSwitchAckEventTrigger(context, component, modeSwitchAck, task, orderIndex, scheduleCalls));
				}
				// Fetched once and passed to every port-based trigger and access point below.
				IGenComponentType componentType = Runnable.GetComponentType();
				foreach (IGenDataReceptionTrigger dataReceive in Runnable.GetDataReceptionTriggers())
				{
					TriggerList.Add(new PortDataElementTrigger(context, component, componentType, dataReceive, task, orderIndex, scheduleCalls));
				}
				foreach (IGenDataReceptionErrorTrigger dataReceiveError in Runnable.GetDataReceptionErrorTriggers())
				{
					TriggerList.Add(new PortDataElementTrigger(context, component, componentType, dataReceiveError, task, orderIndex, scheduleCalls));
				}
				foreach (IGenDataSendComplTrigger dataSendError in Runnable.GetDataSendCompletionTriggers())
				{
					TriggerList.Add(new PortDataElementTrigger(context, component, componentType, dataSendError, task, orderIndex, scheduleCalls));
				}
				foreach (IGenOPInvocationTrigger opInvocation in Runnable.GetOPInvocationTriggers())
				{
					TriggerList.Add(new OperationInvocationTrigger(context, component, componentType, opInvocation, task, orderIndex, scheduleCalls));
				}
				foreach (IGenOperationCallReturnsTrigger asyncServerCallReturns in Runnable.GetOperationCallReturnsTriggers())
				{
					TriggerList.Add(new AsynchronousServerCallReturnsTrigger(context, component, componentType, asyncServerCallReturns, task, orderIndex, scheduleCalls));
				}

				// Receive points (direct, polling, waiting, and by-value under AR4) are created
				// with flags false,false. Send points use false,true, write accesses true,true and
				// read accesses true,false.
				DataSendPointList = new List<PortDataElementAccessPoint>();
				DataReceivePointList = new List<PortDataElementAccessPoint>();
				foreach (IGenRunnableDataAccess directReceivePoint in Runnable.GetDirectReceivePoints())
				{
					PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, directReceivePoint, false, false);
					DataReceivePointList.Add(pointInfo);
				}
				foreach (IGenRunnableDataAccess pollingReceivePoint in Runnable.GetPollingReceivePoints())
				{
					PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, pollingReceivePoint, false, false);
					DataReceivePointList.Add(pointInfo);
				}
				foreach (IGenRunnableDataAccess waitingReceivePoint in Runnable.GetWaitingReceivePoints())
				{
					PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, waitingReceivePoint, false, false);
					DataReceivePointList.Add(pointInfo);
				}
				if (!IsAr3)
				{
					AR4.IGenRunnable Ar3Runnable = Runnable as AR4.IGenRunnable;
					foreach (IGenRunnableDataAccess directReceivePointByValue in Ar3Runnable.GetDirectReceivePointsByValue())
					{
						PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, directReceivePointByValue, false, false);
						DataReceivePointList.Add(pointInfo);
					}
				}

				foreach (IGenRunnableDataAccess directSendPoint in Runnable.GetDirectSendPoints())
				{
					PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, directSendPoint, false, true);
					DataSendPointList.Add(pointInfo);
				}
				foreach (IGenRunnableDataAccess queuedSendPoint in Runnable.GetQueuedSendPoints())
				{
					PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, queuedSendPoint, false, true);
					DataSendPointList.Add(pointInfo);
				}
				// Any access from the full list whose mode is Send is also added to
				// DataSendPointList.
				foreach (IGenRunnableDataAccess dataAccess in Runnable.GetAllDataAccesses())
				{
					if (dataAccess.AccessType == GenRunnableDataAccessMode.GenRunnableDataAccessModeSend)
					{
						PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, dataAccess, false, true);
						DataSendPointList.Add(pointInfo);
					}
				}

				DataWriteAccessList = new List<PortDataElementAccessPoint>();
				foreach (IGenRunnableDataAccess writeAccess in Runnable.GetWriteAccesses())
				{
					PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, writeAccess, true, true);
					DataWriteAccessList.Add(pointInfo);
				}

				DataReadAccessList = new List<PortDataElementAccessPoint>();
				foreach (IGenRunnableDataAccess readAccess in Runnable.GetReadAccesses())
				{
					PortDataElementAccessPoint pointInfo = PortDataElementAccessPoint.createPortDataElementAccessPoint(context, component, componentType, readAccess, true, false);
					DataReadAccessList.Add(pointInfo);
				}

				// Mode switch points stay in the order the API returns them.
				List<PortModeGroupSwitchPoint> modeSwitchArrayList = new List<PortModeGroupSwitchPoint>();
				foreach (IGenModeSwitchPoint modeSwitch in Runnable.GetModeSwitchPoints())
				{
					modeSwitchArrayList.Add(new PortModeGroupSwitchPoint(context, component, modeSwitch));
				}
				ModeSwitchPointList = modeSwitchArrayList.ToArray();

				// Mode access points are keyed and sorted by "instance::port::group", plus a role
				// suffix under AR4. Only the first access with a given key is kept, and later ones
				// are dropped silently.
				SortedList<String, PortModeGroupAccessPoint> modeSortedList = new SortedList<String, PortModeGroupAccessPoint>();
				foreach (IGenModeAccessPoint modeAccess in Runnable.GetModeAccessPoints())
				{
					// Under AR3 every access counts as received, and the key has no role suffix.
					// Sent and received accesses to the same port and group therefore collapse
					// into one entry.
					bool isReceived = true;
					// Example: instance "A", port "P" and group "G" give "A::P::G", which becomes
					// "A::P::G::ReadSentMode" for a sent AR4 access.
					string accessName = component.ComponentInstanceName + "::" + modeAccess.PortPrototype.ShortName + "::" + modeAccess.ModeDeclarationGroupPrototype.ShortName;
					if (!IsAr3)
					{
						AR4.IGenModeAccessPoint modeAccessAR4 = modeAccess as AR4.IGenModeAccessPoint;
						if (modeAccessAR4.AccessRole.Equals(AR4.GenModeAccessRole.GenModeAccessRoleSent))
						{
							isReceived = false;
							accessName += "::ReadSentMode";
						}
						else
						{
							accessName += "::ReadReceivedMode";
						}
					}
					if (!modeSortedList.ContainsKey(accessName))
					{
						modeSortedList.Add(accessName, new PortModeGroupAccessPoint(context, component, modeAccess, isReceived));
					}
				}
				ModeAccessPointList = (new List<PortModeGroupAccessPoint>(modeSortedList.Values)).ToArray();

				ServerCallPointList = new List<PortOperationAccessPoint>();
				ServerReturnPointList = new List<PortOperationAccessPoint>();
				foreach (IGenRunnableOperationAccess serverCall in Runnable.GetServerCallPoints())
				{
					PortOperationAccessPoint pointInfo = PortOperationAccessPoint.createPortOperationAccessPoint(context, component, componentType, serverCall);
					// One access point can land in both lists. It goes to ServerCallPointList when
					// AccessType is not None and to ServerReturnPointList when ResultMode is not
					// None. If both are None, it lands in neither.
					if (pointInfo.AccessType != GenRunnableOperationAccessMode.GenRunnableOperationAccessModeNone.GetHashCode())
					{
						ServerCallPointList.Add(pointInfo);
					}
					if(pointInfo.ResultMode != GenRunnableOpCallReturnsMode.GenRunnableOpCallReturnsModeNone.GetHashCode())
					{
						ServerReturnPointList.Add(pointInfo);
					}
				}
				
				// Result accesses that have no matching call point go through the same two
				// filters.
				foreach (IGenRunnableOperationAccess serverReturn in Runnable.GetServerCallRetAccessesWithoutOPCall())
				{
					PortOperationAccessPoint pointInfo = PortOperationAccessPoint.createPortOperationAccessPoint(context, component, componentType, serverReturn);
					if (pointInfo.AccessType != GenRunnableOperationAccessMode.GenRunnableOperationAccessModeNone.GetHashCode())
					{
						ServerCallPointList.Add(pointInfo);
					}
					if(pointInfo.ResultMode != GenRunnableOpCallReturnsMode.GenRunnableOpCallReturnsModeNone.GetHashCode())
					{
						ServerReturnPointList.Add(pointInfo);
					}
				}

				// Exclusive area accesses are keyed and sorted by area name. A repeated name is
				// reported through context.reportError, and only the first access is kept.
				SortedList<string, ExclusiveAreaAccess> exclSortedList = new SortedList<string, ExclusiveAreaAccess>();
				foreach (IGenExclusiveAreaAccess exclArea in Runnable.GetExclusiveAreaAccesses())
				{
					ExclusiveAreaAccess exclDetails = new ExclusiveAreaAccess(context, component, exclArea, ComponentInstance);
					if (exclSortedList.ContainsKey(exclDetails.ExclusiveAreaRef.ExclusiveAreaName))
					{
						context.reportError("Duplicated access to Exclusive Area " + exclDetails.ExclusiveAreaRef.ExclusiveAreaName + " in runnable " + Runnable.ShortName + "\n");
					}
					else
					{
						exclSortedList.Add(exclDetails.ExclusiveAreaRef.ExclusiveAreaName, exclDetails);
					}
				}
				ExclusiveAreaAccessList = (new List<ExclusiveAreaAccess>(exclSortedList.Values)).ToArray();

				// Inter-runnable variable accesses are keyed and sorted by variable name.
				SortedList<string, InterRunnableVariableAccess> irvSortedList = new SortedList<string, InterRunnableVariableAccess>();
				foreach (IGenInterRunnableVariableAccess irv in Runnable.GetInterRunnableVariableAccesses())
				{
					InterRunnableVariableAccess irvDetails = new InterRunnableVariableAccess(context, component, componentType, irv);
					irvSortedList.Add(irvDetails.InterRunnableVariableRef.InterRunnableVariableName, irvDetails);
				}
				InterRunnableVariableAccessList = (new List<InterRunnableVariableAccess>(irvSortedList.Values)).ToArray();
			}
		}

		/// <summary>
		/// Serializable view of one component type, including its runnables, memories, calibration
		/// data, mode receive points and NvM-related data.
		/// </summary>
		private class ComponentType
		{
			public string ComponentTypeName;
			/// <summary>
			/// Set only when SymbolProps is non-empty; it then keeps the short name while
			/// ComponentTypeName carries SymbolProps. Otherwise it stays null.
			/// </summary>
			public string ComponentTypeShortName;
			public int RealizationType;
			public bool SupportsMultipleInstances;
			public String Description;
			public int ImplementationCodeType;
			public String[] DataLayerLinkList;
			/// <summary>
			/// Numeric value of the API's type enum.
			/// </summary>
			public int Type;
			public PerInstanceMemory[] PerInstanceMemories;
			public Runnable[] Runnables;
			public PortModeGroup[] ModeReceivePoints;
			public CalibrationParameter[] CalibrationParameters;
			public CalibrationParameter[] CalibrationPorts;
			public CalibrationParameter[] CalibrationPrototypes;
			public NvBlockDescriptor[] NvBlockDescriptors;
			public ServiceDependency[] NvMBlockNeedServiceDependencies;

			/// <summary>
			/// ComponentInstance and ComponentInstanceInfo may be null for a type without an
			/// instance. ECUProject is passed on to each Runnable for the task lookup.
			/// </summary>
			public ComponentType(SerializationContext context, IGenComponentType ComponentType, IGenComponent ComponentInstance, Component ComponentInstanceInfo, IGenECUProject ECUProject)
			{
				Type = ComponentType.Type.GetHashCode();
				ComponentTypeName = ComponentType.ShortName;
				if (ComponentInstanceInfo != null)
				{
					// The back-link is set first, so the constructors called below already see the
					// instance's type.
					ComponentInstanceInfo.ComponentType = this;
				}
				// A non-empty SymbolProps replaces the name used from here on, including the
				// registry key at the end and the name handed to the mode groups.
				if (!ComponentType.SymbolProps.Equals(""))
				{
					ComponentTypeShortName = ComponentTypeName;
					ComponentTypeName = ComponentType.SymbolProps;
				}
				RealizationType = ComponentType.RealizationType.GetHashCode();
				SupportsMultipleInstances = ComponentType.SupportsMultipleInstances;
				Description = ComponentType.Description;
				ImplementationCodeType = ComponentType.ImplementationCodeType.GetHashCode();
				DataLayerLinkList = OLEObjectMapper.createLink((IGenItem)ComponentType);

				// AR4 registers the included data types and AR3 the used data types; local data
				// types are skipped in both cases.
				if (!IsAr3)
				{
					IGenComponentType componentTypeAR4 = (IGenComponentType)ComponentType;
					foreach (IGenDataType dataType in componentTypeAR4.GetIncludedDataTypes())
					{
						if (!dataType.IsLocal)
						{
							DataType.createDataType(context, this, ComponentType, dataType);
						}
					}
				}
				else
				{
					IGenComponentType componentTypeAR3 = (IGenComponentType)ComponentType;
					foreach (IGenDataType dataType in componentTypeAR3.GetUsedDataTypes())
					{
						if (!dataType.IsLocal)
						{
							DataType.createDataType(context, this, ComponentType, dataType);
						}
					}
				}

				foreach (IGenModeDeclarationGroup modeDeclGroup in ComponentType.GetUsedModeDeclarationGroups())
				{
					ModeGroup.createModeDeclarationGroup(context, this, ComponentType, modeDeclGroup, ComponentTypeName);
				}

				List<PerInstanceMemory> perInstanceMemArray = new List<PerInstanceMemory>();
				foreach (IGenPerInstanceMemory perInstanceMem in ComponentType.GetPerInstanceMemories())
				{
					perInstanceMemArray.Add(new PerInstanceMemory(context, this, ComponentType, perInstanceMem));
				}
				PerInstanceMemories = perInstanceMemArray.ToArray();

				// Type-level calibration parameters and ports are always built. Instance-level
				// calibration ports are built only when a component instance is given.
				CalibrationParameters = CalibrationParameter.createCalibrationParameterInfos(context, this, ComponentType);
				if (ComponentInstance != null)
				{
					ComponentInstanceInfo.CalibrationPorts = CalibrationPort.createCalibrationPortInfos(context, this, ComponentInstance);
				}
				CalibrationPorts = CalibrationParameter.createCalibrationPortInfos(context, this, ComponentType);

				// Every runnable is built with the same instance and project, so they share the
				// task lookup source.
				List<Runnable> runnableArray = new List<Runnable>();
				foreach (IGenRunnable runnable in ComponentType.GetRunnables())
				{
					runnableArray.Add(new Runnable(context, ComponentInstanceInfo, runnable, ComponentInstance, ECUProject));
				}
				Runnables = runnableArray.ToArray();

				// Under AR3, mode receive points are built once per type name. A later type with
				// the same name reuses the array from the registered entry, which carries the
				// first instance's info.
				if (IsAr3)
				{
					if (context.componentTypes.ContainsKey(ComponentTypeName))
					{
						ModeReceivePoints = context.componentTypes[ComponentTypeName].ModeReceivePoints;
					}
					else
					{
						List<PortModeGroup> modeReceivePointArray = new List<PortModeGroup>();
						foreach (IGenPortPrototype port in ComponentType.GetPortPrototypes())
						{
							foreach (IGenModeDeclarationGroupPrototype modeGroup in port.ModeDeclarationGroupPrototypes)
							{
								modeReceivePointArray.Add(PortModeGroup.createPortModeGroup(context, ComponentInstanceInfo, port, modeGroup, port.IsInput()));
							}
						}
						ModeReceivePoints = modeReceivePointArray.ToArray();
					}
				}

				// An adaptive AUTOSAR service realization collects NvBlock descriptors. A
				// descriptor that yields a calibration prototype through the out parameter also
				// adds it to CalibrationPrototypes, and null means it has none.
				if (RealizationType == GenCompRealizationType.GenCompRealizationAdaptiveAutosarService.GetHashCode()) // ADAD only data
				{
					List<CalibrationParameter> AdaptiveCalibrationPrototypes = new List<CalibrationParameter>();
					List<NvBlockDescriptor> nvBlockDescriptorList = new List<NvBlockDescriptor>();
					foreach (IGenNvBlockDescriptor nvBlockDesc in ComponentType.GetNvBlockDescriptors())
					{
						CalibrationParameter AdaptiveCalibrationPrototype;
						nvBlockDescriptorList.Add(new NvBlockDescriptor(context, this, ComponentInstanceInfo, ComponentInstance, nvBlockDesc, out AdaptiveCalibrationPrototype));
						if (AdaptiveCalibrationPrototype != null)
						{
							AdaptiveCalibrationPrototypes.Add(AdaptiveCalibrationPrototype);
						}
					}
					NvBlockDescriptors = nvBlockDescriptorList.ToArray();
					CalibrationPrototypes = AdaptiveCalibrationPrototypes.ToArray();
				}
				else if (!IsAr3)
				{
					// Non-adaptive AR4 types record only NvM block-need service dependencies. For
					// non-adaptive AR3 types both arrays stay null.
					List<ServiceDependency> NvMBlockNeedServiceDependenciesArray = new List<ServiceDependency>();
					AR4.IGenComponentType componentTypeAR4 = ComponentType as AR4.IGenComponentType;
					foreach (AR4.IGenServiceDependency serviceDependency in componentTypeAR4.GetServiceDependenciesByType(AR4.GenServiceNeedType.GenServiceNeedTypeNvmBlockNeeds))
					{
						NvMBlockNeedServiceDependenciesArray.Add(new ServiceDependency(serviceDependency));
					}
					NvMBlockNeedServiceDependencies = NvMBlockNeedServiceDependenciesArray.ToArray();
				}

				// Registration comes last, after the lookup above, and replaces any earlier type
				// with the same name.
				context.componentTypes[ComponentTypeName] = this;
			}
		}

		/// <summary>
		/// Single-method error sink that takes the message text.
		/// </summary>
		public interface IReportError
		{
			void reportError(string text);
		}
	}

	/// <summary>
	/// Exposed to COM through IDispatch, so callers bind late by dispatch id.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IMicrosarRteGenSerializer
	{
		/// <summary>
		/// Fixes the dispatch id that late-bound callers use for SerializeGenData.
		/// </summary>
		[DispId(1)]
		void SerializeGenData(Object serviceapi, String outputfile);
	}
}
