// Stands in for the enums of the WiX bootstrapper application API: the members the installer and the engine stand-in use.
namespace WixToolset.BootstrapperApplicationApi;

public enum Display { Full, Passive, Embedded, None }
public enum LaunchAction { Unknown, Install, Uninstall, UnsafeUninstall, UpdateReplace, UpdateReplaceEmbedded }
public enum LogLevel { Standard, Error }
public enum Result { None, Abort, Error, Cancel }
public enum RegistrationType { None, Full }
public enum RelationType { None, Upgrade }
public enum ResumeType { None, Suspend }
public enum ApplyRestart { None, RestartRequired }
