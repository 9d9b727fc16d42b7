/*
 * Holds the fixed text of the hub's line protocol: command names, the key names that label fields
 * in a payload, and the framing pieces (command template, response header pattern, end-of-payload
 * marker, line terminator, payload length limit). Every command name, that is every Cmd constant
 * except the formatting template, is six letters long. Key constants are used in
 * GeminiProtocolKeyName attributes on record types such as WiFiIPSettings and
 * SerialNumberResponse. PayloadValue builds the "key = value" form of a single payload line.
 * Nothing here holds state: every member is a compile-time constant or a pure function.
 */
namespace Jalrobex.Gemini
{
    internal static class Protocol
    {
        internal const string CmdBeginRelativeMove = "DOMOVE";
        internal const string CmdCenter = "CENTER";
        internal const string CmdEnableTemperatureCompensation = "SETTCE";
        internal const string CmdFactoryReset = "RESETH";
        internal const string CmdFindHome = "DOHOME";
        /// <summary>
        /// Wraps a command in angle brackets. Arguments 0, 3 and 4 go in as text. Argument 1 is
        /// formatted with at least one digit and argument 2 with at least two, zero-padded, so both
        /// must be integral types because the D specifier only accepts those. For example ("F", 1,
        /// 5, "GETSTA", "") gives "&lt;F105GETSTA&gt;", which has the same shape as the probe
        /// written by SerialCommunicationChannel.Open.
        /// </summary>
        internal const string CmdFormattingTemplate = "<{0}{1:D1}{2:D2}{3}{4}>";
        internal const string CmdGetConfiguration = "GETCFG";
        internal const string CmdGetStatus = "GETSTA";
        internal const string CmdHalt = "DOHALT";
        internal const string CmdMoveAbsolute = "MOVABS";
        internal const string CmdMoveAbsoluteRotator = "MOVEPA";
        internal const string CmdPingDevice = "GETDNN";
        internal const string CmdPushWifiConfiguration = "PUSHWF";
        internal const string CmdSetBacklashCompensationEnabled = "SETBCE";
        internal const string CmdSetBacklashCompensationSteps = "SETBCS";
        internal const string CmdSetDeviceType = "SETDEV";
        internal const string CmdSetHomeAtStartup = "SETHOS";
        internal const string CmdSetLedBrightness = "SETLED";
        internal const string CmdSetNickname = "SETDNN";
        internal const string CmdSetReversed = "SETREV";
        /// <summary>
        /// All five coefficient constants, A through E, hold the same string, so the command name
        /// alone does not tell which coefficient a request sets.
        /// </summary>
        internal const string CmdSetTemperatureCompensationCoefficientA = "SETTCC";
        internal const string CmdSetTemperatureCompensationCoefficientB = "SETTCC";
        internal const string CmdSetTemperatureCompensationCoefficientC = "SETTCC";
        internal const string CmdSetTemperatureCompensationCoefficientD = "SETTCC";
        internal const string CmdSetTemperatureCompensationCoefficientE = "SETTCC";
        internal const string CmdSetTemperatureCompensationMode = "SETTCM";
        internal const string CmdSetTemperatureCompensationModeAtStartup = "SETTCS";
        internal const string CmdSetWifiSecurityKey = "WFSECK";
        internal const string CmdSetWifiSecurityMode = "WFSECM";
        internal const string CmdSetWifiSsid = "WFSSID";
        internal const string CmdSetWifiToDefaults = "WRESET";
        internal const string CmdSetWifiWepKeyIndex = "WFWEPK";
        /// <summary>
        /// Holds the same string as CmdFactoryReset, so both names send the same command.
        /// </summary>
        internal const string CmdReset = "RESETH";
        internal const string CmdWiFiScan = "WFSCAN";
        internal const string CmdGetLastLoadedNetwork = "GETNET";
        internal const string CmdLoadNextNetwork = "NXTNET";
        internal const string CmdGetHubIPSettings = "GETHIP";
        internal const string CmdSetHubStaticIP = "SETSIP";
        internal const string CmdSetHubStaticMask = "SETHSM";
        internal const string CmdSetHubStaticGateway = "SETHSG";
        internal const string CmdSetHubDHCP = "SETHSD";
        internal const string CmdSaveHubStaticIPSettings = "SAVEIP";
        internal const string CmdResetHubStaticIPSettings = "SIPRST";
        internal const string CmdGetSerialNumber = "GETSER";
        internal const string CmdGetWiFiIPSettings = "GETWIP";
        internal const string CmdSetWiFiStaticIP = "SETWIP";
        internal const string CmdSetWiFiStaticMask = "SETWSM";
        internal const string CmdSetWiFiStaticGateway = "SETWSG";
        internal const string CmdSetWiFiDHCP = "SETWSD";
        internal const string CmdSaveWiFiStaticIPSettings = "SAVEWF";
        /// <summary>
        /// Key values keep their case and inner spaces exactly as written. Most are eight
        /// characters long, but some are not: "ERROR TEXT", "Is Sleeping", "WiFi WEP Key Index",
        /// "Serial Number", and the network keys from "IP" down.
        /// </summary>
        internal const string KeyBacklashCompensationEnabled = "BLCompOn";
        internal const string KeyBacklashCompensationSteps = "BLCSteps";
        internal const string KeyCurrentPositionInSteps = "CurrStep";
        internal const string KeyCurrentPositionInDegrees = "CurentPA";
        internal const string KeyTargetPositionInDegrees = "TargetPA";
        internal const string KeyDeviceType = "Dev Type";
        internal const string KeyDirectionReversed = "iReverse";
        internal const string KeyErrorId = "ERROR ID";
        internal const string KeyErrorMessage = "ERROR TEXT";
        internal const string KeyFirmwareVersion = "Firmware";
        internal const string KeyHandControllerDetected = "HandCtrl";
        internal const string KeyHomeAtStartup = "HOnStart";
        internal const string KeyIsHomed = "Is Homed";
        internal const string KeyIsHoming = "IsHoming";
        internal const string KeyIsMoving = "IsMoving";
        internal const string KeyIsSleeping = "Is Sleeping";
        internal const string KeyLedBrightness = "LEDBrite";
        internal const string KeyMaxPosition = "MaxSteps";
        internal const string KeyMaximumSpeed = "MaxSpeed";
        internal const string KeyNickname = "Nickname";
        internal const string KeyRemoteIoDetected = "RemoteIO";
        internal const string KeySkyPositionAngleOffset = "SkyPAOff";
        internal const string KeyTargetPositionInSteps = "TargStep";
        internal const string KeyTemperatureCompensationAtStartup = "TC Start";
        internal const string KeyTemperatureCompensationCoefficientA = "TCMode A";
        internal const string KeyTemperatureCompensationCoefficientB = "TCMode B";
        internal const string KeyTemperatureCompensationCoefficientC = "TCMode C";
        internal const string KeyTemperatureCompensationCoefficientD = "TCMode D";
        internal const string KeyTemperatureCompensationCoefficientE = "TCMode E";
        internal const string KeyTemperatureCompensationEnabled = "TComp On";
        internal const string KeyTemperatureCompensationMode = "CurrenTC";
        internal const string KeyTemperatureInCelsius = "CurrTemp";
        internal const string KeyTemperatureProbeDetected = "TempProb";
        internal const string KeyWifiAttached = "WiFi Mod";
        internal const string KeyWifiConnected = "WiFiConn";
        internal const string KeyWifiEncryptionKey = "WiFiSecK";
        internal const string KeyWifiFirmwareCompatible = "WiFiFVOk";
        internal const string KeyWifiFirmwareVersion = "WiFiFVer";
        internal const string KeyWifiIpAddress = "WiFiAddr";
        internal const string KeyWifiSecurityMode = "WiFiSecM";
        internal const string KeyWifiSsid = "WiFiSSID";
        internal const string KeyWifiWepKeyIndex = "WiFi WEP Key Index";
        internal const string KeyWiredIpAddress = "Wired IP";
        internal const string KeyGetSerialNumber = "Serial Number";
        /// <summary>
        /// Two spaces sit inside "Scan  ID" and "Sig  Str", and they are part of the value.
        /// </summary>
        internal const string KeyScanID = "Scan  ID";
        internal const string KeyScanIndex = "SC Index";
        internal const string KeyNetworkCount = "NetCount";
        internal const string KeyScanSSID = "ScanSSID";
        internal const string KeyScanSecurityMode = "Sec Mode";
        internal const string KeyNetworkType = "Net Type";
        internal const string KeySignalStrength = "Sig  Str";
        internal const string KeyLastLoadComplete = "LoadDone";
        internal const string KeyCurrentIP = "IP";
        internal const string KeyCurrentMask = "Mask";
        internal const string KeyCurrentGateway = "Gateway";
        internal const string KeyCurrentPDNS = "PNS";
        internal const string KeyCurrentSDNS = "SNS";
        internal const string KeyCurrentDefaultIP = "Def. IP";
        internal const string KeyCurrentDefaultMask = "Def. Mask";
        internal const string KeyCurrentDHCP = "DHCP";
        internal const string KeyCurrentNetBIOSName = "NetBIOS";
        internal const string KeyCurrentMACAddress = "MAC";
        internal const string KeyPendingIPAddress = "New IP";
        internal const string KeyPendingMask = "New Mask";
        internal const string KeyPendingGateway = "New GW";
        internal const string KeyPendingDHCP = "New DHCP";
        internal const string KeyConfigMode = "Config";
        internal const string LineTerminator = "\n";
        internal const int PayloadMaxLength = 128;
        internal const string RspEndOfPayloadMarker = "END";
        /// <summary>
        /// Matches a whole header line that is a '!' alone or a '!' followed by exactly two digits,
        /// which are captured in the group TID. "!07" matches with TID "07". Because both ends are
        /// anchored, "!7" and "!123" do not match.
        /// </summary>
        internal const string RspHeaderRegex = "^!(?<TID>\\d\\d)?$";

        /// <summary>
        /// Formats one payload line as key, space, equals sign, space, value. For example,
        /// Protocol.KeyNickname.PayloadValue("Scope") gives "Nickname = Scope". A null value
        /// formats as empty text.
        /// </summary>
        internal static string PayloadValue( this string key, string value )
        {
            return string.Format( "{0} = {1}", key, value );
        }
    }
}
