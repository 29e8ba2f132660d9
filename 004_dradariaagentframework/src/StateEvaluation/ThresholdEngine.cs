/*
 * Turns cooked monitoring values into per-item and per-task states. ProcessCooked and
 * ProcessCooked_ESX walk each T_Data and ask GetStateByThreshold for the state of each cooked scan
 * detail. They fold those states into one task state by StatePriority order, and any unknown item
 * forces the unknown state. GetStateByThreshold checks a value against the decimal ranges or
 * string rules in that scan detail's ThresholdParams entry, then settles zero, one or two matches
 * into a single state. When the response already carries an error, ProcessCooked skips thresholds
 * and derives the state from the error text through GetStateByError instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Diagnostics;

using log4net;
using dradaria.agent.framework.serverproxy;
using System.Security.Cryptography;
using dradaria.agent.framework.util;


namespace dradaria.agent.framework.StateEvaluation
{
    /* =====================================================================================
    //   Clasname:  ThresholdEngine
    //   Purpose :  This class process the cooked data received from monitoring task 
    //   Description: This class process the COOKED in data in T_DATA , performs the Threshold / State Transition 
    //                 operation on the COOKED data , stores the result in the DTORequest and sets into the DTOResponse.
    // ======================================================================================== */

    public class ThresholdEngine
    {
        /// <summary>
        /// Sentinel for a scan detail whose monitoring or state processing is switched off. A task
        /// still at this value after the item loop is turned into 3, so it does not reach the
        /// output.
        /// </summary>
        private const int NO_STATE = -1;
        /// <summary>
        /// State used whenever no single state can be settled; one cooked item at this value forces
        /// the whole task to it.
        /// </summary>
        private const int UNKNOWN_STATE = 8;
        /// <summary>
        /// Marker returned by GetStateByError for error code 204. ProcessCooked swaps it for the
        /// request's LastState before it is stored.
        /// </summary>
        private const int SPECIAL_TASKSTATE_HANDLING = 100;

        /// <summary>
        /// Evaluates the threshold every return T_DATAs in the DTOResponse
        /// </summary>
        /// <param name="dtoRequest">The taskId and other required details for evaluating threshold</param>
        /// <param name="dtoResponse">The COOKED data to evaluate threshold</param>
        public void ProcessCooked(DTORequest dtoRequest, DTOResponse dtoResponse)
        {
            try
            {
                serverproxy.T_Data[] dataCDO = dtoResponse.GetData();

                // Collects one stateful copy per T_Data, in input order. It is handed to the
                // response only after every item is processed, so an exception part way leaves the
                // response without any stateful data.
                List<serverproxy.T_DataWithState> dTAPlusState = new List<serverproxy.T_DataWithState>();

                foreach (serverproxy.T_Data data in dataCDO)
                {
                    serverproxy.T_Cooked[] cookedCDO = data.Cooked;


                    // Once an unknown item is seen this stays true for the rest of the T_Data and
                    // overrides the folded state at the end.
                    bool unknownScanItemStateExist = false;
                    // Running task state. It takes the first item's state, then moves only to a
                    // state whose order is lower.
                    int TaskStateEval = NO_STATE;
                    // Slot in cookedPlusState for the current item; it starts at -1 and is
                    // incremented before use.
                    int MaxIndex = -1;


                    // Sized to the cooked array so each item's result lands at the same index. In
                    // the error branch no slot is filled and all stay null.
                    serverproxy.T_CookedWithState[] cookedPlusState = null;
                    if (cookedCDO != null)
                        cookedPlusState = new serverproxy.T_CookedWithState[cookedCDO.Length];
                    else
                        cookedPlusState = new serverproxy.T_CookedWithState[0];

                    // The first non-empty per-item error is copied to the response and never
                    // overwritten. Because it lives on the response, it also sends every later
                    // T_Data in this call down the error branch.
                    if (!string.IsNullOrEmpty(data.ErrorMessage) && string.IsNullOrEmpty(dtoResponse.getErrorMessage()))
                    {
                        dtoResponse.setErrorMessage(data.ErrorMessage);
                    }



                    if (string.IsNullOrEmpty(dtoResponse.getErrorMessage()))
                    {
                        int maxOrder = 0, CurrScanDetailOrder = 0;

                        // A null Cooked array is read as empty, which leaves the task state at
                        // NO_STATE so it becomes 3 below.
                        foreach (serverproxy.T_Cooked cooked in cookedCDO ?? new serverproxy.T_Cooked[0])
                        {

                            serverproxy.T_CookedWithState newCooked = new serverproxy.T_CookedWithState();
                            int cookState = UNKNOWN_STATE;
                            CurrScanDetailOrder = maxOrder;
                            MaxIndex = MaxIndex + 1;
                            if (!string.IsNullOrEmpty(cooked.CookedData))
                            {
                                // Trimming writes back into the incoming cooked item as well as
                                // the stored copy, so decimal parsing and string rules ignore
                                // surrounding spaces.
                                cooked.CookedData = cooked.CookedData.Trim();
                            }
                            cookState = GetStateByThreshold(cooked.ScanDetail, cooked.CookedData, dtoRequest);
                            if (Logger.IsDebugEnabled)
                                Logger.DebugFormat("TaskID : {0}, ScanDetailName: {1} with value of {2} , Identified State from GetStateByThreshold() is: {3}", data.TaskID, cooked.ScanDetail, cooked.CookedData, cookState);
                            // Seeds the running state from the first item, or from the next item
                            // when every earlier one returned NO_STATE.
                            if (TaskStateEval == NO_STATE)
                            {
                                TaskStateEval = cookState;
                            }


                            //If there are any unknown scan items present , we need to force the task state to Unknown
                            if (unknownScanItemStateExist || cookState == UNKNOWN_STATE)
                            {
                                unknownScanItemStateExist = true;
                            }

                            // Only ranked states take part in the priority fold. NO_STATE and
                            // unknown items are still stored per item but are ignored here.
                            if (!unknownScanItemStateExist && cookState != NO_STATE)
                            {

                                if (Logger.IsDebugEnabled)
                                    Logger.DebugFormat("TaskID : {0}, StateInfo.Count: {1}", data.TaskID, StatePriority.Instance.StateInfo.Count);
                                // Lower order wins. Example: a first item with state 5 and order 2
                                // sets TaskStateEval=5 and maxOrder=2. A later item with state 4
                                // and order 3 tests 3 < GetOrder(5)=2, which is false, so the task
                                // stays 5; an item with order 1 would replace it.
                                CurrScanDetailOrder = StatePriority.Instance.GetOrder(cookState);
                                // maxOrder starts at 0, so the first ranked item sets the
                                // baseline. After that the baseline is re-read from the current
                                // task state on every item.
                                if (maxOrder == 0)
                                {
                                    maxOrder = CurrScanDetailOrder;
                                }
                                else if (TaskStateEval > 0)
                                {
                                    maxOrder = StatePriority.Instance.GetOrder(TaskStateEval);
                                }

                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat("TaskID : {0}, ScanDetailName: {1}, CurrentScanDetailState order: {2}, PreviousScanDetailState order: {3} ",
                                                              data.TaskID,
                                                              cooked.ScanDetail,
                                                              CurrScanDetailOrder,
                                                              maxOrder);
                                }

                                if (CurrScanDetailOrder < maxOrder)
                                {
                                    TaskStateEval = cookState;
                                }
                            }
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("TaskID : {0}, ScanDetailName: {1}, State is set to : {2}", data.TaskID, cooked.ScanDetail, cookState);
                            }
                            newCooked.ScanDetail = cooked.ScanDetail;
                            newCooked.CookedData = cooked.CookedData;
                            newCooked.State = cookState;
                            // Storing at MaxIndex keeps each result in the same position as its
                            // incoming cooked item.
                            cookedPlusState.SetValue(newCooked, MaxIndex);
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("TaskID : {0}, TaskState for this TData is {1} ", dtoRequest.TaskID, TaskStateEval);
                            }
                        }//End loop for cookedCDO
                    }
                    else
                    {
                        // With an error present no thresholds are evaluated. The state comes from
                        // the response's error text alone.
                        string strErrorMsg = dtoResponse.getErrorMessage();
                        TaskStateEval = GetStateByError(strErrorMsg, dtoRequest.ServiceID);

                        //special handling required.WMI connection issues 
                        if (TaskStateEval == SPECIAL_TASKSTATE_HANDLING)
                            TaskStateEval = dtoRequest.LastState;

                        if (Logger.IsDebugEnabled)
                            Logger.DebugFormat("TaskID : {0}, Error reported from scan {1}, State determined is {2} ", data.TaskID, dtoResponse.getErrorMessage(), TaskStateEval);
                    }
                    // A task with no cooked items, or whose items all returned NO_STATE, falls
                    // back to state 3.
                    if (TaskStateEval == NO_STATE)
                    {
                        TaskStateEval = 3;
                    }
                    // Applied last, so an unknown item wins over both the priority fold and the
                    // fallback.
                    if (unknownScanItemStateExist)
                    {
                        TaskStateEval = UNKNOWN_STATE;
                    }

                    serverproxy.T_DataWithState dataCDOPlusState = new serverproxy.T_DataWithState();

                    // The final state is also written onto the request object passed in, where the
                    // caller can read it.
                    dtoRequest.CurrentState = TaskStateEval;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Current state of the task is {1}", data.TaskID, dtoRequest.CurrentState);


                    // Client display version that was selfhealed during task status processing
                    if (dtoRequest.SelfhealStatus != null && dtoRequest.SelfhealStatus.SelfHealStatus != null)
                    {
                        // SelfHealing is set only when the request carries a status with a
                        // non-null SelfHealStatus; otherwise the field keeps its default.
                        dataCDOPlusState.SelfHealing = dtoRequest.SelfhealStatus;
                    }

                    dataCDOPlusState.TaskID = data.TaskID;
                    dataCDOPlusState.TaskState = TaskStateEval;
                    // The error text is rewritten for output only; the state was already derived
                    // from the original text above.
                    dataCDOPlusState.ErrorMessage = ChangeErrorMessage(data.TaskID, dtoResponse.getErrorMessage());
                    dataCDOPlusState.LocalScanTime = data.LocalScanTime;
                    dataCDOPlusState.DataDelay = data.DataDelay;
                    dataCDOPlusState.Cooked = cookedPlusState;


                    dTAPlusState.Add(dataCDOPlusState);
                }
                dtoResponse.setTdataWithState(dTAPlusState.ToArray());
            }
            catch (Exception e)
            {
                // Any exception ends the whole call. It is logged and swallowed, and no stateful
                // data is set on the response.
                if (Logger.IsErrorEnabled)
                    Logger.ErrorFormat("TaskId: {0}, Exception {1}", dtoRequest.TaskID, e);
            }

        }

        /// <summary>
        /// Rewrites the SNMP marker text into a fixed general-error phrase and returns everything
        /// else unchanged. Example: "Poll failed: SNMP exception with Error 5" becomes "Poll
        /// failed: SNMP: Cannot perform operation, General Error  5", keeping the space that
        /// followed the marker. Null or empty input, and any exception, return the input as is.
        /// </summary>
        private string ChangeErrorMessage(Nullable<int> taskid, string errormsg)
        {
            try
            {
                const string SNMPConnectErrMsg = "SNMP exception with Error";
                if (!(string.IsNullOrEmpty(errormsg)))
                {
                    Logger.DebugFormat("TaskID : {0}, errormsg : {1}", taskid, errormsg);

                    // Ordinal, case-sensitive search; only the first occurrence is replaced.
                    int indxSNMPError = errormsg.IndexOf(SNMPConnectErrMsg, StringComparison.Ordinal);

                    if (indxSNMPError < 0)
                    {
                        return errormsg;
                    }
                    else
                    {
                        var modifiederrormsg = errormsg.Substring(0, indxSNMPError)
                            + "SNMP: Cannot perform operation, General Error "
                            + errormsg.Substring(indxSNMPError + SNMPConnectErrMsg.Length);

                        Logger.DebugFormat("TaskID : {0}, replaced : {1}", taskid, modifiederrormsg);

                        return modifiederrormsg;
                    }

                }
                else
                {
                    Logger.DebugFormat("TaskID : {0}, errormsg : {1}, is null empty no post processing needed", taskid, errormsg);
                    return errormsg;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("TaskID : {0}, errormsg : {1}, error processing exception {2}", taskid, errormsg, e);
                return errormsg;

            }
        }

        /// <summary>
        /// Evaluates the state for the corresponding scan detail cooked data
        /// </summary>
        /// <param name="ScanDetailName">The name of the ScandDetail, for eg: C_Drive |-| FixedSpace(%)</param>
        /// <param name="CookedDataValue">The actual cooked data for the above Scan detail</param>
        /// <param name="dtoRequest">The taskId and other required details for evaluating threshold</param>
        /// <returns>The state of the taskid</returns>
        public int GetStateByThreshold(string ScanDetailName, string CookedDataValue, DTORequest dtoRequest)
        {
            // The state stays UNKNOWN_STATE when there are no threshold params at all, when the
            // scan detail has no entry, or when an exception is caught below. NO_STATE is returned
            // only when the entry exists but monitoring or state processing is off.
            int state = UNKNOWN_STATE;
            decimal localCookedData = 0;
            // Holds the boxed state of every threshold the value matches; its count decides the
            // result in the switch below.
            ArrayList MatchedThreasholdsArList = new ArrayList();

            try
            {
                Dictionary<string, ThresholdParams> thresholdParamList = dtoRequest.getThresholdParamList();

                if (thresholdParamList.Count > 0)
                {
                    ThresholdParams thrdParams = new ThresholdParams();

                    if (thresholdParamList.TryGetValue(ScanDetailName, out thrdParams))
                    {
                        if (Logger.IsDebugEnabled)
                            Logger.DebugFormat("TaskID : {0}, ScanDetailName: {1}, Processforstate: {2}, Monitoringtypeon: {3}", dtoRequest.TaskID, ScanDetailName, thrdParams.Processforstate, thrdParams.Monitoringtypeon);
                        // Both flags must be on; otherwise the item gets NO_STATE and is left out
                        // of the task state fold.
                        if (thrdParams.Monitoringtypeon && thrdParams.Processforstate)
                        {
                            if (thrdParams.ThresholdTypeSelection == ThresholdParams.ThresholdType.Decimal)
                            {
                                // The cooked text is parsed with the current culture, so decimal
                                // and group separators follow the machine's regional settings.
                                localCookedData = Utility.LocalizedDecimalTryParse(CookedDataValue, CultureInfo.CurrentCulture, Logger);

                                if (Logger.IsDebugEnabled)
                                    Logger.DebugFormat("TaskID : {0}, Cooked data value: {1} after LocalizedDecimalTryParse: {2}  ", dtoRequest.TaskID, CookedDataValue, localCookedData);

                                if (thrdParams.ThresholdValues == null || thrdParams.ThresholdValues.Count == 0)
                                {
                                    if (Logger.IsWarnEnabled)
                                        Logger.WarnFormat("TaskID : {0}, No threshold set for this scan item: {1}  ", dtoRequest.TaskID, ScanDetailName);
                                }
                                foreach (Threshold threshold in thrdParams.ThresholdValues)
                                {
                                    if (Logger.IsDebugEnabled)
                                        Logger.DebugFormat("TaskID : {0}, CookedDataValue {1}, threshold.valueLow {2}, threshold.valueHigh {3}, threshold.state{4} ", dtoRequest.TaskID, localCookedData, threshold.valueLow, threshold.valueHigh, threshold.state);

                                    // Bounds are inclusive at both ends, so a value on a shared
                                    // boundary matches two adjacent ranges. Example: ranges 0–80
                                    // and 80–100 both match 80.
                                    if (localCookedData >= threshold.valueLow && localCookedData <= threshold.valueHigh)
                                    {
                                        MatchedThreasholdsArList.Add(threshold.state);
                                    }
                                }
                            }
                            else if (thrdParams.ThresholdTypeSelection == ThresholdParams.ThresholdType.String)
                            {
                                if (thrdParams.ThresholdValues == null || thrdParams.ThresholdValues.Count == 0)
                                {
                                    if (Logger.IsWarnEnabled)
                                        Logger.WarnFormat("TaskID : {0}, No threshold set for this scan item: {1}  ", dtoRequest.TaskID, ScanDetailName);
                                }
                                else
                                {
                                    if (Logger.IsDebugEnabled)
                                        Logger.DebugFormat("TaskID : {0}, Scan detail name: {1}, Cooked data value: {2}", dtoRequest.TaskID, ScanDetailName, CookedDataValue);

                                    foreach (Threshold threshold in thrdParams.ThresholdValues)
                                    {
                                        string shouldBe = string.Empty;
                                        // For string thresholds valueLow is a polarity flag: 0
                                        // negates the rule and 1 keeps it positive. The text set
                                        // here only affects logging.
                                        if (threshold.valueLow == 0)
                                        {
                                            shouldBe = "does not";
                                        }
                                        if (Logger.IsDebugEnabled)
                                            Logger.DebugFormat("TaskID : {0}, Processing Threshold for Scan detail with name: {1}, String value: [ {2} ], String evaluation type: [ " + shouldBe + " {3} ], State: {4} ", dtoRequest.TaskID, ScanDetailName, threshold.valueString, threshold.valueStringEval, threshold.state);

                                        ProcessStringThreshold(dtoRequest.TaskID.ToString(), threshold, CookedDataValue, MatchedThreasholdsArList);
                                    }
                                }

                            }

                            // Zero matches, or three or more, give UNKNOWN_STATE.
                            switch (MatchedThreasholdsArList.Count)
                            {
                                case 1:
                                    state = (int)MatchedThreasholdsArList[0];

                                    if (Logger.IsDebugEnabled)
                                        Logger.DebugFormat("TaskID : {0}, MatchedThreasholds: case-1 state is {1}  ", dtoRequest.TaskID, state);
                                    break;
                                case 2:
                                    // Two matches come from a value on a shared boundary. Keeping
                                    // the previous state when it is one of them holds the task
                                    // steady on an edge value. Example: 80 matches ranges giving 4
                                    // and 5; with LastState 5 the result is 5, otherwise
                                    // StatePriority chooses between 4 and 5.
                                    int LastState = dtoRequest.LastState;
                                    int FirstThreasholdState = (int)MatchedThreasholdsArList[0];
                                    int SecondThreasholdState = (int)MatchedThreasholdsArList[1];

                                    if (FirstThreasholdState == LastState || SecondThreasholdState == LastState)
                                    {
                                        state = LastState;
                                        if (Logger.IsDebugEnabled)
                                            Logger.DebugFormat("TaskID : {0}, MatchedThreasholds: case-2 set the laststate {1} as current state  ", dtoRequest.TaskID, state);
                                    }
                                    else
                                    {
                                        state = StatePriority.Instance.GetTopPriority(FirstThreasholdState, SecondThreasholdState);
                                        if (Logger.IsDebugEnabled)
                                            Logger.DebugFormat("TaskID : {0}, MatchedThreasholdsArList: case-2 state is {1}  ", dtoRequest.TaskID, state);
                                    }
                                    break;
                                default:
                                    if (Logger.IsDebugEnabled)
                                        Logger.DebugFormat("TaskID : {0}, MatchedThreasholdsArList: Default state  ", dtoRequest.TaskID, state);

                                    state = UNKNOWN_STATE;
                                    break;
                            }
                        }
                        else // no state to process
                        {
                            state = NO_STATE;
                        }
                    }
                    else
                    {
                        if (Logger.IsWarnEnabled)
                            Logger.WarnFormat("Taskid: {0} ,GetStateByThreshold: Scandetail {1} not found in the DTORequest. ", dtoRequest.TaskID, ScanDetailName);
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                    Logger.ErrorFormat("Taskid: {0} ,GetStateByThreshold: Exception: {1} ", dtoRequest.TaskID, e);
            }

            return state;
        }

        /// <summary>
        /// Process string evaluation thresholds and adds state to the <param name="MatchedThreasholdsArList">MatchedThreasholdsArList</param>
        /// </summary>
        /// <param name="TaskID">Task id (used for logging purposes).</param>
        /// <param name="threshold">Threshold.</param>
        /// <param name="CookedDataValue">Cooked data value.</param>
        /// <param name="MatchedThreasholdsArList">Matched thresholds ar list.</param>
        private void ProcessStringThreshold(string TaskID, Threshold threshold, string CookedDataValue, ArrayList MatchedThreasholdsArList)
        {
            try
            {
                // The evaluation names come from the StringValue attributes on
                // StringEvaluationType. valueStringEval must equal one of those texts exactly,
                // case included.
                string matchEval = StringValueUtil.GetEnumStringValue(Threshold.StringEvaluationType.Match, Logger);
                string startsWithEval = StringValueUtil.GetEnumStringValue(Threshold.StringEvaluationType.StartsWith, Logger);
                string endsWithEval = StringValueUtil.GetEnumStringValue(Threshold.StringEvaluationType.EndsWith, Logger);
                string containsEval = StringValueUtil.GetEnumStringValue(Threshold.StringEvaluationType.Contains, Logger);
             
                // The first matching branch wins, so each threshold adds at most one state. A
                // valueLow other than 0 or 1, or an unrecognised evaluation name, adds nothing.
                bool matchedEvalFound = false;

                // match and "is" and "valueLow = 1"
                if (threshold.valueStringEval.Equals(matchEval) && threshold.valueLow == 1 && CookedDataValue.Equals(threshold.valueString))
                {
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: {2}", TaskID, threshold.state, matchEval);
                }
                // match and "does not" "valueLow = 0"
                else if (threshold.valueStringEval.Equals(matchEval) && threshold.valueLow == 0 && !CookedDataValue.Equals(threshold.valueString))
                {
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: [ does not {2} ]", TaskID, threshold.state, matchEval);
                }
                // startsWith and "is" and "valueLow = 1"
                else if (threshold.valueStringEval.Equals(startsWithEval) && threshold.valueLow == 1 && CookedDataValue.StartsWith(threshold.valueString))
                {
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: {2}", TaskID, threshold.state, startsWithEval);
                }
                //stratsWith and "does not" "valueLow = 0"
                else if (threshold.valueStringEval.Equals(startsWithEval) && threshold.valueLow == 0 && !CookedDataValue.StartsWith(threshold.valueString))
                {
                    // Example: eval startWith, valueString "ERR", valueLow 0 and cooked "OK
                    // running" adds the state, because the value does not start with ERR.
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: [ does not {2} ]", TaskID, threshold.state, startsWithEval);
                }
                //endsWith and "is" and "valueLow = 1"
                else if (threshold.valueStringEval.Equals(endsWithEval) && threshold.valueLow == 1 && CookedDataValue.EndsWith(threshold.valueString))
                {
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: {2}", TaskID, threshold.state, endsWithEval);
                }
                //endsWith and "does not" "valueLow = 0"
                else if (threshold.valueStringEval.Equals(endsWithEval) && threshold.valueLow == 0 && !CookedDataValue.EndsWith(threshold.valueString))
                {
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: [ does not {2} ]", TaskID, threshold.state, endsWithEval);
                }
                //Contains and is
                else if (threshold.valueStringEval.Equals(containsEval) && threshold.valueLow == 1 && CookedDataValue.Contains(threshold.valueString))
                {
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: {2}", TaskID, threshold.state, containsEval);
                }
                //Contains and does not
                else if (threshold.valueStringEval.Equals(containsEval) && threshold.valueLow == 0 && !CookedDataValue.Contains(threshold.valueString))
                {
                    MatchedThreasholdsArList.Add(threshold.state);
                    matchedEvalFound = true;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("TaskID : {0}, Added state: {1} to the matched list. String evaluation type: [ does not {2} ]", TaskID, threshold.state, containsEval);
                }

                if (!matchedEvalFound && Logger.IsDebugEnabled)
                    Logger.DebugFormat("TaskID : {0}, State from threshold was not added to the match list, because match evaluation was not detected.", TaskID);
            }
            catch (Exception ex)
            {
                // A null cooked value or threshold field raises here. It is logged, and the
                // threshold contributes no state.
                if (Logger.IsErrorEnabled)
                    Logger.ErrorFormat(" *** ERROR *** Failed to process string threshold. Error: {0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps a scan error message to a state. Connection-type errors take the configured
        /// connection error state; otherwise the first three characters are read as a numeric code.
        /// Messages that are null, empty or under three characters after trimming, codes that do
        /// not parse, and codes not listed all give UNKNOWN_STATE.
        /// </summary>
        private int GetStateByError(string strErrorMsgLocal, int ServiceID)
        {
            int state = UNKNOWN_STATE;
            int errcode = 0;
            if (!string.IsNullOrEmpty(strErrorMsgLocal) && strErrorMsgLocal.Trim().Length >= 3)
            {
                strErrorMsgLocal = strErrorMsgLocal.Trim();

                //Specific scenario handling for  WMI  connection , SNMP connection
                if (containsWMIConnectError(strErrorMsgLocal) || containsSNMPConnectError(strErrorMsgLocal) || containsODBCConnectError(strErrorMsgLocal))
                {
                    // Connection errors are checked on the full trimmed text before any code
                    // parsing, so they win even when the message starts with a listed code.
                    state = GetStateCode_Specialhandling();
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(" GetStateByError: Specialhandling for error code - Determined state is: " + state);
                    return state;
                }

                //must check before replacing string "|||||"
                //IPMI errors returns in following format: [099]|||||IPMI: ERROR: ERROR: Status: There is no Unit of Measure defined for this event. 
                // and causes parse exception
                strErrorMsgLocal = strErrorMsgLocal.Replace("|||||", "");

                // Example: "203 Host reported" parses 203 and gives 1, while text whose first
                // three characters are not an integer leaves the state unknown.
                if (int.TryParse(strErrorMsgLocal.Substring(0, 3), out errcode))
                {
                    switch (errcode)
                    {
                        case 101:
                        case 102:
                        case 201:
                            state = UNKNOWN_STATE;
                            break;
                        case 103:
                            state = 9;
                            break;
                        case 202:
                            state = 12;
                            break;
                        case 203:
                            state = 1;
                            break;
                        case 204:
                            // 204 defers to the caller, which replaces it with the request's
                            // LastState.
                            state = SPECIAL_TASKSTATE_HANDLING;
                            break;
                        case 205:
                            state = 5;
                            break;
                        default:
                            break;
                    }
                }

            }

            return state;
        }

        /// <summary>
        /// True if this error typeis WMI connection related
        /// </summary>
        /// <param name="errorMsg">Error message.</param>
        /// <returns>True if WMI connection error</returns>
        private bool containsWMIConnectError(string errorMsg)
        {
            // Matches any of the listed error-code markers anywhere in the text, case-sensitively.
            if (errorMsg.Contains("AG_ERR_WMIREG_001") ||
                  errorMsg.Contains("AG_ERR_WMIREG_002") ||
                  errorMsg.Contains("AG_ERR_WMI_005") ||
                  errorMsg.Contains("AG_ERR_WMI_004") ||
                  errorMsg.Contains("AG_ERR_CMN_006") ||
                  errorMsg.Contains("AG_ERR_WMI_042") ||
                  errorMsg.Contains("AG_ERR_WMI_056")
               || errorMsg.Contains("AG_ERR_WMIREG_004")
               )
            {
                return true;

            }
            return false;
        }

        /// <summary>
        /// Recognises SNMP connection failures by fixed phrases. The last check also catches the
        /// raw "SNMP exception" text in any casing, so such messages are caught here before
        /// ChangeErrorMessage rewrites them for output.
        /// </summary>
        private bool containsSNMPConnectError(string errorMsg)
        {
            if (Logger.IsDebugEnabled)
                Logger.DebugFormat(" containsSNMPConnectError: Check for for error code -error=[{0}]", errorMsg);


            if (errorMsg.Contains("SNMP: Cannot perform operation, General Error"))
            {
                return true;
            }

            //  "SNMP request timed out"
            if (errorMsg.Contains("SNMP request timed out"))
            {
                return true;
            }

            //  "Device IP not reachable Generic errors Value cannot be null"
            if (errorMsg.Contains("Device IP not reachable Generic errors Value cannot be null"))
            {
                return true;
            }
            if (errorMsg.IndexOf("SNMP exception", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;

        }

        private bool containsODBCConnectError(string errorMsg)
        {
            // Same case-sensitive substring check as the WMI markers, for the two database-style
            // codes.
            if (errorMsg.Contains("AG_ERR_ODBC_001") || errorMsg.Contains("AG_ERR_VERIT_001"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Translates the configured connection-error setting into a state. The text must match one
        /// of the four names exactly; any other value gives UNKNOWN_STATE.
        /// </summary>
        private int GetStateCode_Specialhandling()
        {
            int targeState = UNKNOWN_STATE;

            switch (ApplianceConfig.Instance.ConnectionErrorState)
            {
                case "Failed":
                    targeState = 5;
                    break;
                case "Warning":
                    targeState = 4;
                    break;
                case "No Data":
                    targeState = 1;
                    break;
                case "Stale":
                    targeState = 2;
                    break;
                default:
                    break;
            }
            return targeState;
        }

        /// <summary>
        /// Evaluates the threshold for every return T_DATA in the array of T_Datas.
        /// </summary>
        /// <param name="tData">The array of T_Data received from the Mission Critical server</param>
        /// <returns>The array of T_datawithState, which does the state evaluation for cookeddata</returns>
        public serverproxy.T_DataWithState[] ProcessCooked_ESX(serverproxy.T_Data[] tData)
        {
            // Uses the same folding as ProcessCooked but has no error branch. Requests are looked
            // up from TaskRequestTableAdapter by task id, results are returned rather than set on
            // a response, and no error message or self-heal status is copied.
            List<serverproxy.T_DataWithState> dTAPlusState = new List<serverproxy.T_DataWithState>();
            try
            {
                foreach (serverproxy.T_Data data in tData)
                {
                    serverproxy.T_Cooked[] cookedCDO = data.Cooked;
                    bool unknownScanItemStateExist = false;
                    DTORequest dtoRequest = null;
                    int TaskStateEval = NO_STATE;
                    int MaxIndex = -1;
                    int maxOrder = 0, CurrScanDetailOrder = 0;

                    serverproxy.T_CookedWithState[] cookedPlusState = null;
                    if (cookedCDO != null)
                        cookedPlusState = new serverproxy.T_CookedWithState[cookedCDO.Length];
                    else
                        cookedPlusState = new serverproxy.T_CookedWithState[0];

                    // A null Cooked array is read as empty here.
                    foreach (serverproxy.T_Cooked cooked in cookedCDO ?? new serverproxy.T_Cooked[0])
                    {
                        serverproxy.T_CookedWithState newCooked = new serverproxy.T_CookedWithState();
                        int cookState = UNKNOWN_STATE;
                        CurrScanDetailOrder = maxOrder;
                        MaxIndex = MaxIndex + 1;
                        //get dtoRequest(From Task Request Table)
                        dtoRequest = TaskRequestTableAdapter.Instance.GetDTORequest(data.TaskID.Value);
                        if (!string.IsNullOrEmpty(cooked.CookedData))
                        {
                            cooked.CookedData = cooked.CookedData.Trim();
                        }
                        cookState = GetStateByThreshold(cooked.ScanDetail, cooked.CookedData, dtoRequest);

                        if (Logger.IsDebugEnabled)
                            Logger.DebugFormat("ProcessCooked_ESX(): TaskID : {0}, ScanDetailName: {1} with value of {2} , Identified State from GetStateByThreshold() is: {3}", data.TaskID, cooked.ScanDetail, cooked.CookedData, cookState);
                        if (TaskStateEval == NO_STATE)
                        {
                            TaskStateEval = cookState;
                        }

                        //If there are any unknown scan items present , we need to force the task state to Unknown
                        if (unknownScanItemStateExist || cookState == UNKNOWN_STATE)
                        {
                            unknownScanItemStateExist = true;
                        }

                        if (!unknownScanItemStateExist && cookState != NO_STATE)
                        {

                            if (Logger.IsDebugEnabled)
                                Logger.DebugFormat("ProcessCooked_ESX(): TaskID : {0}, StateInfo.Count: {1}", data.TaskID.Value, StatePriority.Instance.StateInfo.Count);
                            CurrScanDetailOrder = StatePriority.Instance.GetOrder(cookState);
                            if (maxOrder == 0)
                            {
                                maxOrder = CurrScanDetailOrder;
                            }
                            else if (TaskStateEval > 0)
                            {
                                maxOrder = StatePriority.Instance.GetOrder(TaskStateEval);
                            }

                            if (Logger.IsDebugEnabled)
                                Logger.DebugFormat("ProcessCooked_ESX(): TaskID : {0}, ScanDetailName: {1}, CurrentScanDetailState order: {2}, PreviousScanDetailState order: {3} ",
                                                    data.TaskID,
                                                   cooked.ScanDetail,
                                                   CurrScanDetailOrder,
                                                    maxOrder);

                            if (CurrScanDetailOrder < maxOrder)
                            {
                                TaskStateEval = cookState;
                            }
                        }
                        if (Logger.IsDebugEnabled)
                            Logger.DebugFormat("ProcessCooked_ESX(): TaskID : {0}, ScanDetailName: {1}, State is set to : {2}", data.TaskID, cooked.ScanDetail, cookState);

                        newCooked.ScanDetail = cooked.ScanDetail;
                        newCooked.CookedData = cooked.CookedData;
                        newCooked.State = cookState;
                        cookedPlusState.SetValue(newCooked, MaxIndex);
                        if (Logger.IsDebugEnabled)
                            Logger.DebugFormat("ProcessCooked_ESX(): TaskID : {0}, TaskState for this TData is {1} ", data.TaskID.Value, TaskStateEval);
                    }//End loop for cookedCDO

                    // Same fallback to 3 and the same unknown override as ProcessCooked, applied
                    // in the same order.
                    if (TaskStateEval == NO_STATE)
                    {
                        TaskStateEval = 3;
                    }
                    //if there are any unknown state scanitem , it must set the task state to unknown
                    if (unknownScanItemStateExist)
                    {
                        TaskStateEval = UNKNOWN_STATE;
                    }

                    serverproxy.T_DataWithState dataCDOPlusState = new serverproxy.T_DataWithState();

                    // With no cooked items dtoRequest is still null here, so it is fetched now.
                    if (dtoRequest == null)
                        dtoRequest = TaskRequestTableAdapter.Instance.GetDTORequest(data.TaskID.Value);
                    // CurrentState is set only on the fetched request object.
                    dtoRequest.CurrentState = TaskStateEval;
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("ProcessCooked_ESX(): TaskID : {0}, Current state of the task is {1}", data.TaskID, dtoRequest.CurrentState);

                    dataCDOPlusState.TaskID = data.TaskID;
                    dataCDOPlusState.TaskState = TaskStateEval;
                    dataCDOPlusState.LocalScanTime = data.LocalScanTime;
                    dataCDOPlusState.DataDelay = data.DataDelay;
                    dataCDOPlusState.Cooked = cookedPlusState;

                    dTAPlusState.Add(dataCDOPlusState);
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                    Logger.ErrorFormat("ProcessCooked_ESX(): Exception {0}", e);
                // Failures are logged and rethrown as a new general exception. The caller gets no
                // partial results, and the original exception is not attached as the inner
                // exception.
                throw new Exception("ProcessCooked_ESX(): Not able to process the data for State");
            }

            return dTAPlusState.ToArray();
        }

        //Description: Data Delay is calculated with local scan time and current time
        private int GetDataDelay(string LocalScanTime)
        {
            // Parses the scan time with the current culture and hands its ticks to
            // Utility.getElapsedTime. An unparseable string throws FormatException, and the long
            // result is cast to int without an overflow check.
            long ConvertedLocalScantime = Convert.ToDateTime(LocalScanTime).Ticks;            
            long elapsedTime = Utility.getElapsedTime(ConvertedLocalScantime);
            return (int)elapsedTime;
        }

        /// <summary>
        /// One logger shared by all instances, since it is static.
        /// </summary>
        private static AgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(ThresholdEngine)));

    }//End of class ThresholdEngine

}

namespace dradaria.agent.framework
{

    /// <summary>
    /// Represents Thresholds parameters to be processed for state given the details of the Scan detail
    /// Current Thresholds associated
    /// Threshold processing enabled
    /// Monitoring Type enabled
    /// The previous state to the current one to be evaluated
    /// </summary>
    public class ThresholdParams
    {
        public string ScanDetail_Name;
        public bool Processforstate;
        public bool Monitoringtypeon;
        public int PreviousState;
        public int CookID;
        /// <summary>
        /// Ranges or string rules for the scan detail. GetStateByThreshold checks every entry and
        /// collects each match.
        /// </summary>
        public List<Threshold> ThresholdValues;
        /// <summary>
        /// Selects decimal range checks or string rules in GetStateByThreshold. Any other value
        /// collects no matches, so the item ends as UNKNOWN_STATE.
        /// </summary>
        private ThresholdType m_thresholdTypeSelection;

        public ThresholdType ThresholdTypeSelection
        {
            get { return m_thresholdTypeSelection; }
            set { m_thresholdTypeSelection = value; }
        }

        // scan detail threshold type
        public enum ThresholdType
        {
            Decimal = 0x01,
            String = 0x02,
        }

    }

    /// <summary>
    /// Represents the Threshold
    /// Threshold has the range of values and the corresponding state for the particular monitoring type
    /// </summary>
    public class Threshold
    {
        /// <summary>
        /// Text compared against the cooked value for string thresholds.
        /// </summary>
        public string valueString;
        /// <summary>
        /// Evaluation name compared against the StringValue texts of StringEvaluationType.
        /// </summary>
        public string valueStringEval;
        /// <summary>
        /// Inclusive lower bound for decimal thresholds. For string thresholds it is the polarity
        /// flag: 1 for a positive rule and 0 for a negated one.
        /// </summary>
        public decimal valueLow;
        /// <summary>
        /// Inclusive upper bound; it is not read for string thresholds.
        /// </summary>
        public decimal valueHigh;
        /// <summary>
        /// State added to the match list when this threshold matches.
        /// </summary>
        public int state;

        //Add different types of string operation evaluation
        public enum StringEvaluationType
        {
            /// <summary>
            /// These attribute texts, not the enum names, are what valueStringEval is compared
            /// against, for example "startWith" rather than "StartsWith".
            /// </summary>
            [StringValue("match")]
            Match = 1,

            [StringValue("startWith")]
            StartsWith = 2,

            [StringValue("endWith")]
            EndsWith = 3,

            [StringValue("contain")]
            Contains = 4,
        }
    }

}
