/*
 * Checks the assembled wiring against a list of required links, each naming a source node, a
 * target node and a wire-type index in the WireCatalog singleton. Evaluate looks up the actually
 * laid wire for every link and fills a Report with missing links and links whose wire voltage
 * differs from the blueprint type. RunTest judges only completeness, moves MissionState to Test,
 * and returns it to Assembly on failure. GetPostMortemText reports only voltage errors plus the
 * flight log. GetBlueprintText renders the same link list as numbered rich-text lines.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Чертёж схемы: какие узлы каким проводом соединить. Проверяет собранный монтаж
/// по чертежу и выдаёт текст чертежа и разбор после полёта.
/// </summary>
public class BlueprintChecker : MonoBehaviour
{
    /// <summary>
    /// One required connection. Direction matters: the wire must run from `from` to `to`, because
    /// the search looks only at the source node's outputs.
    /// </summary>
    [System.Serializable]
    public class Link
    {
        public ElectricNode from;
        public ElectricNode to;
        [Tooltip("Номер типа провода в WireCatalog, начиная с 0")]
        public int wireTypeIndex;
    }

    /// <summary>Итог проверки: недостающие провода и провода не того напряжения.</summary>
    public class Report
    {
        public readonly List<string> missing = new List<string>();
        public readonly List<string> wrongVoltage = new List<string>();

        /// <summary>
        /// Complete ignores wrongVoltage, so wiring with every wire present but at the wrong
        /// voltage still counts as complete.
        /// </summary>
        public bool Complete { get { return missing.Count == 0; } }
        public bool VoltageOk { get { return wrongVoltage.Count == 0; } }
    }

    public List<Link> links = new List<Link>();

    [Header("События")]
    public UnityEvent onTestPassed;
    /// <summary>
    /// Receives the message for the first missing wire only.
    /// </summary>
    public StringEvent onTestFailed;

    public Report Evaluate()
    {
        var report = new Report();
        var catalog = WireCatalog.Instance;
        foreach (var link in links)
        {
            // Null or half-filled links are skipped silently, so they count neither as missing nor
            // as wrong.
            if (link == null || link.from == null || link.to == null) continue;

            var wire = FindWire(link.from, link.to);
            if (wire == null)
            {
                report.missing.Add("Нет провода: " + link.from.DisplayName + " → " + link.to.DisplayName);
                continue;
            }

            // With no catalog, or an index Get does not resolve, the voltage check is skipped and
            // the link can only be reported as missing.
            var type = catalog == null ? null : catalog.Get(link.wireTypeIndex);
            // Approximately avoids float rounding noise, so, for example, 27 and 27.000001 count
            // as equal.
            if (type != null && !Mathf.Approximately(wire.voltage, type.voltage))
            {
                report.wrongVoltage.Add(link.from.DisplayName + " → " + link.to.DisplayName
                    + ": стоит " + wire.label + ", по чертежу " + type.label);
            }
        }
        return report;
    }

    private static ElectricWire FindWire(ElectricNode from, ElectricNode to)
    {
        // Returns the first output wire of `from` that ends at `to`. A wire laid the other way, to
        // → from, does not match.
        for (int i = 0; i < from.outputWires.Count; i++)
        {
            var wire = from.outputWires[i];
            if (wire != null && wire.to == to) return wire;
        }
        return null;
    }

    /// <summary>
    /// Проверка на стенде: проходит, когда проложены все провода чертежа.
    /// Напряжение здесь не проверяется, ошибки в нём проявятся в полёте.
    /// </summary>
    public bool RunTest()
    {
        // The phase switches to Test before evaluation. On a pass it stays in Test unless an
        // onTestPassed listener changes it.
        if (MissionState.Instance != null) MissionState.Instance.BeginTest();

        var report = Evaluate();
        if (report.Complete)
        {
            if (onTestPassed != null) onTestPassed.Invoke();
            return true;
        }

        if (MissionState.Instance != null) MissionState.Instance.BeginAssembly();
        // Complete is false here, so missing has at least one entry and index 0 exists.
        if (onTestFailed != null) onTestFailed.Invoke(report.missing[0]);
        return false;
    }

    public string GetBlueprintText()
    {
        var catalog = WireCatalog.Instance;
        var sb = new StringBuilder();
        int number = 1;
        foreach (var link in links)
        {
            if (link == null || link.from == null || link.to == null) continue;

            // A newline goes before every entry except the first, so the text has no trailing
            // newline. `number` grows only for links that are printed, so numbering has no gaps
            // when links are skipped.
            if (number > 1) sb.Append('\n');
            sb.Append(number).Append(". ").Append(link.from.DisplayName)
                .Append(" → ").Append(link.to.DisplayName).Append(": ");

            var type = catalog == null ? null : catalog.Get(link.wireTypeIndex);
            if (type == null)
            {
                sb.Append("?");
            }
            else
            {
                // TextMeshPro rich-text color tag wrapping the color name and wire label.
                sb.Append("<color=").Append(WireCatalog.Hex(type.color)).Append(">")
                    .Append(type.colorName).Append(", ").Append(type.label).Append("</color>");
            }
            number++;
        }
        return sb.ToString();
    }

    /// <summary>Разбор после полёта: ошибки монтажа и журнал полёта.</summary>
    public string GetPostMortemText()
    {
        var sb = new StringBuilder();
        var report = Evaluate();
        // Evaluates the current wiring again. Missing wires are not listed here, only voltage
        // errors.
        if (report.wrongVoltage.Count > 0)
        {
            sb.Append("Ошибки монтажа:");
            foreach (var line in report.wrongVoltage)
            {
                sb.Append("\n• ").Append(line);
            }
        }
        else
        {
            sb.Append("Монтаж выполнен по чертежу.");
        }

        // The flight log is appended after a blank line, and only if it has entries.
        if (MissionState.Instance != null && MissionState.Instance.Log.Count > 0)
        {
            sb.Append("\n\nЖурнал полёта:\n").Append(MissionState.Instance.GetLogText());
        }
        return sb.ToString();
    }
}
