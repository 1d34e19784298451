/*
 * Supplies the fixed event identifiers as static properties and collects all eight, in declaration
 * order, into a list.
 */
namespace sdpv2.api.model;
using System;
using System.Collections.Generic;

public static class event_ids
{
    /// <summary>
    /// Each getter parses its string into a new Guid on every read; Guid is a value type, so
    /// repeated reads still compare equal.
    /// </summary>
    public static Guid EVENT_ID_SDPV2_STATE_CHANGED { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F00}"); } }
    public static Guid EVENT_ID_SDPV2_CHANNEL_ON_ERROR { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F01}"); } }
    public static Guid EVENT_ID_SDPV2_GLOBAL_CONFIG_ON_UPDATE { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F02}"); } }
    public static Guid EVENT_ID_SDPV2_DEVICE_SETTINGS_ON_UPDATE { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F03}"); } }
    public static Guid EVENT_ID_SDPV2_SMART_NOTIFICATION_ON_UPDATE { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F04}"); } }
    public static Guid EVENT_ID_SDPV2_DPC_STATE_ON_UPDATE { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F05}"); } }
    public static Guid EVENT_ID_SDPV2_SWG_ON_UPDATE { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F06}"); } }
    public static Guid EVENT_ID_SDPV2_LOGS_COLLECTION_ON_PUBLISH { get { return new Guid("{53445076-3265-7674-0010-50E3EF2F9F07}"); } }
    /// <summary>
    /// Builds a fresh list on each call, so a caller may change it without affecting other callers;
    /// an identifier added above is absent here unless it is also listed.
    /// </summary>
    public static List<Guid> ToList() {
        return new List<Guid> {
            EVENT_ID_SDPV2_STATE_CHANGED, 
            EVENT_ID_SDPV2_CHANNEL_ON_ERROR, 
            EVENT_ID_SDPV2_GLOBAL_CONFIG_ON_UPDATE, 
            EVENT_ID_SDPV2_DEVICE_SETTINGS_ON_UPDATE, 
            EVENT_ID_SDPV2_SMART_NOTIFICATION_ON_UPDATE, 
            EVENT_ID_SDPV2_DPC_STATE_ON_UPDATE, 
            EVENT_ID_SDPV2_SWG_ON_UPDATE, 
            EVENT_ID_SDPV2_LOGS_COLLECTION_ON_PUBLISH };
    }
}
