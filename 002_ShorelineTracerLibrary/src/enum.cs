#pragma warning disable CS8981, CA1050

namespace Shoreline_Tracer_Library;

/// <summary> main programm modes </summary>
public enum MODE { Calibration, Samples, Sessions, Schedules, None };


/// <summary> scan model modes. Wl, wsl, macro model </summary>
public enum SCANMODE { WL, WSL, MacroModel };


/// <summary> shoreline state ; canclose; isclosed; none </summary>
public enum SHORELINE_STATE { CanClose, IsClosed, None };


/// <summary> tracing task state ; invalid; cantrace; tracing; stopped; isclosed</summary>
public enum TRACING_STATUS { Invalid, CanTrace, Tracing, Stopped, IsClosed };

/// <summary> Mode ai : macro, micro, none </summary>
public enum TypeModel { Macro, Micro, None };

#pragma warning restore CS8981, CA1050
