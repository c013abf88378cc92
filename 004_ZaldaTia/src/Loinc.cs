/*
 * Maps LOINC codes to localized labels and uses that table to name FHIR observations and their
 * components. Both lookups try the first coding's code in Labels first. They then fall back to
 * text carried by the resource itself and return null when nothing is found.
 */
using System.Collections.Generic;
using PeldeVan.Fhir.Data;

namespace ZaldaTia
{
public static class Loinc
{
  public const string SYSTEM = "http://loinc.org";

  /// <summary>
  /// Keyed by the bare code string. The static constructor fills it before any member of the class
  /// is used.
  /// </summary>
  public static Dictionary<string, string> Labels;

  static Loinc() { InitLabels(); }

  public static void InitLabels()
  {
    Labels = new Dictionary<string, string>();
    Labels["14743-9"] = HealthStrings.loinc_14743_9;
    Labels["29463-7"] = HealthStrings.loinc_29463_7;
    Labels["35095-9"] = HealthStrings.loinc_35095_9;
    Labels["43151-0"] = HealthStrings.loinc_43151_0;
    Labels["55417-0"] = HealthStrings.loinc_55417_0;
    Labels["59408-5"] = HealthStrings.loinc_59408_5;
    Labels["8310-5"] = HealthStrings.loinc_8310_5;
    Labels["8462-4"] = HealthStrings.loinc_8462_4;
    Labels["8480-6"] = HealthStrings.loinc_8480_6;
    Labels["8867-4"] = HealthStrings.loinc_8867_4;
  }

  /// <summary>
  /// Fallback order: the table label for the first coding, then that coding's display, then the
  /// first identifier's value, else null.
  /// </summary>
  public static string GetFhirObsType(FhirObservation obs)
  {
    string text = null;
    if (obs.code?.coding != null && obs.code.coding.Length != 0) {
      string label;
      Labels.TryGetValue(obs.code.coding[0].code, out label);
      if (label != null) {
        text = label;
      }
      else {
        text = obs.code.coding[0].display;
      };
    }
    if (text == null && obs.identifier != null && obs.identifier.Count > 0) {
      text = obs.identifier[0].value;
    };
    return text;
  }

  /// <summary>
  /// Works like GetFhirObsType, except that the last fallback is the code's free text rather than
  /// an identifier.
  /// </summary>
  public static string GetComponentLabel(FhirObsComponent comp)
  {
    string text = null;
    FhirCoding c = null;
    if (comp.code?.coding != null && comp.code.coding.Length != 0) {
      c = comp.code.coding[0];
    };
    if (c != null) {
      Labels.TryGetValue(c.code, out text);
      if (text == null) {
        text = c.display;
      };
    };
    if (text == null) {
      text = comp.code?.text;
    };
    return text;
  }
}
}
