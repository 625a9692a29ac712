using System;
using System.Runtime.CompilerServices;

static internal class ComponentVersionInfo {
  /// <summary>
  /// The last part of the version string is a build stamp; it is kept identical to the prefix of
  /// the informational version.
  /// </summary>
  public const String ComponentVersion = "2.4.6.220205";
  public const String ComponentInformationalVersion = "2.4.6.220205-f18692a1b99f33b7150c58f734e2ba9137f4b908";
};
static internal class SELRONIXVersionInfo {
  public const String ProductDescription = "SELRONIX Group - JCOBridge: Bridge library between CLR and JVM";
  public const String ProductCopyright = "Copyright © SELRONIX s.r.l. 2022";
  public const String Company = "SELRONIX s.r.l.";
  public const String Trademark = "SELRONIX s.r.l.";
  public const String CurrentVersion = "2.0.0.0";
};
