// Circuit issue: the assembly stand (C1 wiring, C2 power, C3 blueprint test) and the mission (C4).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

namespace JamGame.Tests
{
    public class CircuitTests : EngineTest
    {
        static T Node<T>(string name, Vector3 position) where T : ElectricNode
        {
            var node = Box(name, position, Vector3.one * 0.3f).gameObject.AddComponent<T>();
            node.displayName = name;
            return node;
        }

        /// <summary>The stand's managers: electric system, wire catalog, wire builder, mission.</summary>
        static MissionState Stand()
        {
            var go = Obj("Stand");
            go.AddComponent<ElectricSystem>();
            go.AddComponent<WireCatalog>();
            go.AddComponent<WireBuilder>().wireMaterial = new Material(Shader.Find("HDRP/Unlit"));
            return go.AddComponent<MissionState>();
        }

        static ElectricWire Lay(ElectricNode from, ElectricNode to, int type)
        {
            WireBuilder.Instance.SelectType(type);
            WireBuilder.Instance.StartOrFinishWire(from);
            WireBuilder.Instance.StartOrFinishWire(to);
            return from.outputWires.Count > 0 ? from.outputWires[from.outputWires.Count - 1] : null;
        }

        static void RightClick() => Tap(KeyCode.Mouse1);

        static void Tap(KeyCode key) { Host.Press(key); Host.Frame(); Host.Frame(); }

        static void Aim(float yaw) { Host.Look(yaw / 2f, 0f); Host.Frame(); }

        [Fact]
        public void KeysAndRightClicksLayAWireBetweenAimedNodesAndZUndoesIt()
        {
            BatteryNode bat = null;
            SubsystemNode radio = null;
            Transform outPort = null, inPort = null;
            Scene(() =>
            {
                Ground();
                Player(Vector3.zero).gameObject.AddComponent<CircuitInteractor>();
                var prefab = Obj("WirePrefab", new Vector3(0f, -10f, 0f)).AddComponent<ElectricWire>();
                prefab.onBrightness = 2f;
                Stand().GetComponent<WireBuilder>().wirePrefab = prefab.gameObject;
                bat = Node<BatteryNode>("Батарея", new Vector3(0f, 1.6f, 2f));
                radio = Node<SubsystemNode>("Рация", new Vector3(2f, 1.6f, 2f));
                outPort = Obj("Out", new Vector3(0.1f, 1.7f, 1.8f), bat.transform).transform;
                inPort = Obj("In", new Vector3(1.9f, 1.7f, 1.8f), radio.transform).transform;
                bat.outputPorts.Add(outPort);
                radio.inputPorts.Add(inPort);
            });
            Host.Frame();
            Host.Press(KeyCode.Alpha2);
            RightClick();
            Assert.True(WireBuilder.Instance.IsPending);
            Aim(45f);
            RightClick();

            ElectricWire wire = bat.outputWires[0];
            Assert.Same(radio, wire.to);
            Assert.Equal((27f, "27 В"), (wire.voltage, wire.label));
            var line = wire.GetComponent<LineRenderer>();
            Assert.Equal(outPort.position, line.GetPosition(0));
            Assert.Equal(inPort.position, line.GetPosition(1));
            var block = new MaterialPropertyBlock();
            line.GetPropertyBlock(block);
            Assert.Equal(new Color(2f, 0.4f, 0.4f, 1f), block.GetColor("_UnlitColor")); // the prefab's glow, source powered

            Tap(KeyCode.Z);
            Assert.True(wire == null);
            Assert.Empty(bat.outputs);
            Assert.Empty(radio.inputs);

            // Reverse order: the subsystem (no outputs) is marked by its input; a click on empty
            // space drops the mark.
            RightClick();
            Aim(45f);
            RightClick();
            Assert.False(WireBuilder.Instance.IsPending);
            Aim(-45f);
            RightClick();
            Aim(-45f);
            RightClick();
            Assert.Same(radio, bat.outputWires[0].to);
            Assert.Same(bat, radio.inputWires[0].from);
        }

        [Fact]
        public void WiringRefusalsPortLimitsAndEditingOnlyInAssembly()
        {
            MissionState mission = null;
            BatteryNode bat = null;
            ElectricNode relay = null, relay2 = null;
            SubsystemNode radio = null;
            Scene(() =>
            {
                Ground();
                Player(Vector3.zero).gameObject.AddComponent<CircuitInteractor>();
                mission = Stand();
                bat = Node<BatteryNode>("Батарея", new Vector3(0f, 1.6f, 2f));
                relay = Node<ElectricNode>("Реле", new Vector3(5f, 0f, 5f));
                relay2 = Node<ElectricNode>("Реле2", new Vector3(6f, 0f, 5f));
                radio = Node<SubsystemNode>("Рация", new Vector3(7f, 0f, 5f));
            });
            var said = new List<string>();
            WireBuilder.Instance.Message += said.Add;
            Host.Frame();

            Assert.Equal("Нельзя подключить узел к самому себе", relay.ValidateConnectionTo(relay));
            Lay(bat, relay, 0);
            Lay(relay, relay2, 0);
            Assert.Equal("У 'Батарея' нет свободных выходов (макс. 1)", bat.ValidateConnectionTo(relay2));
            Assert.Equal("У 'Реле' нет свободных входов (макс. 1)", relay2.ValidateConnectionTo(relay));
            relay.maxInputs = 2;
            Assert.Equal("Эти узлы уже соединены", relay2.ValidateConnectionTo(relay));

            // A node with no free output is marked by its free input; a refused target keeps the mark.
            WireBuilder.Instance.StartOrFinishWire(radio);
            WireBuilder.Instance.StartOrFinishWire(bat);
            Assert.Equal("У 'Батарея' нет свободных выходов (макс. 1)", said[^1]);
            Assert.True(WireBuilder.Instance.IsPending);
            WireBuilder.Instance.StartOrFinishWire(relay2);
            Assert.Same(radio, relay2.outputWires[0].to);
            WireBuilder.Instance.StartOrFinishWire(radio);
            Assert.Equal("У «Рация» нет свободных разъёмов", said[^1]);
            WireBuilder.Instance.StartOrFinishWire(relay);
            Assert.True(WireBuilder.Instance.IsPending);
            WireBuilder.Instance.StartOrFinishWire(relay);
            Assert.False(WireBuilder.Instance.IsPending);

            // Outside Assembly the keys and clicks do nothing.
            mission.BeginTest();
            int count = said.Count;
            Tap(KeyCode.Alpha3);
            Tap(KeyCode.Z);
            RightClick();
            Assert.Equal(0, WireBuilder.Instance.SelectedIndex);
            Assert.False(WireBuilder.Instance.IsPending);
            Assert.Single(relay2.outputWires);
            Assert.Equal(count, said.Count);
        }

        [Fact]
        public void BatteryPowersTheSubsystemThroughTheWireAndPowerChangeFiresOnce()
        {
            BatteryNode bat = null;
            SubsystemNode radio = null;
            Scene(() =>
            {
                Stand();
                bat = Node<BatteryNode>("Батарея", Vector3.zero);
                radio = Node<SubsystemNode>("Рация", Vector3.right);
            });
            var changes = new List<bool>();
            radio.onPowerChanged.AddListener(changes.Add);
            ElectricWire wire = Lay(bat, radio, 1);
            Host.Frame();
            Assert.True(bat.IsPowered);
            Assert.False(radio.IsPowered); // decided from the source's state of the last tick
            Host.Play(0.5f);
            Assert.True(radio.IsOn);
            Assert.Equal(new[] { true }, changes);

            WireBuilder.Instance.UndoLast();
            Host.Play(0.5f);
            Assert.True(wire == null);
            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public void TestButtonReportsTheMissingLinkThenPasses()
        {
            MissionState mission = null;
            BatteryNode bat = null;
            SubsystemNode radio = null, lamp = null;
            BlueprintChecker checker = null;
            TextMeshProUGUI prompt = null, blueprint = null, selected = null, message = null;
            GameObject root = null;
            Scene(() =>
            {
                Ground();
                var fps = Player(Vector3.zero);
                fps.promptText = prompt = Ui<TextMeshProUGUI>("Prompt", 640, 100, 400, 40);
                mission = Stand();
                bat = Node<BatteryNode>("Батарея", new Vector3(5f, 0f, 5f));
                bat.maxOutputs = 2;
                radio = Node<SubsystemNode>("Рация", new Vector3(6f, 0f, 5f));
                lamp = Node<SubsystemNode>("Лампа", new Vector3(7f, 0f, 5f));
                checker = mission.gameObject.AddComponent<BlueprintChecker>();
                checker.links.Add(new BlueprintChecker.Link { from = bat, to = radio, wireTypeIndex = 1 });
                checker.links.Add(new BlueprintChecker.Link { from = bat, to = lamp, wireTypeIndex = 0 });
                Box("TestButton", new Vector3(0f, 1.6f, 1.5f), Vector3.one * 0.2f).gameObject.AddComponent<TestButton>().checker = checker;
                root = Ui<RectTransform>("Tablet", 200, 500, 300, 300).gameObject;
                var panel = Obj("TabletUI").AddComponent<BlueprintPanel>();
                panel.checker = checker;
                panel.panelRoot = root;
                panel.blueprintText = blueprint = Ui<TextMeshProUGUI>("Blueprint", 200, 500, 300, 200, root.transform);
                panel.selectedWireText = selected = Ui<TextMeshProUGUI>("Selected", 200, 380, 300, 30);
                panel.messageText = message = Ui<TextMeshProUGUI>("Message", 200, 340, 300, 30);
            });
            string failed = null;
            int passed = 0;
            checker.onTestFailed.AddListener(m => failed = m);
            checker.onTestPassed.AddListener(() => passed++);
            var phases = new List<MissionPhase>();
            mission.onPhaseChanged.AddListener(phases.Add);
            Host.Frame();
            Assert.Equal("1. Батарея → Рация: <color=#FF3333>красный, 27 В</color>\n"
                + "2. Батарея → Лампа: <color=#4080FF>синий, 12 В</color>", blueprint.text);

            Lay(bat, radio, 1);
            Assert.Equal("Провод: <color=#FF3333>красный, 27 В</color>", selected.text);
            Assert.Equal("Батарея → Рация: 27 В", message.text);
            Host.Play(3f);
            Assert.Equal("", message.text);
            Assert.Equal("[E] Проверить схему", prompt.text);
            Tap(KeyCode.E);
            Assert.Equal("Нет провода: Батарея → Лампа", failed);
            Assert.Equal(new[] { MissionPhase.Test, MissionPhase.Assembly }, phases);

            Lay(bat, lamp, 0);
            Tap(KeyCode.E);
            Assert.Equal(1, passed);
            Assert.Equal(MissionPhase.Test, mission.Phase);
            Assert.False(prompt.gameObject.activeSelf); // the button is off outside Assembly

            Tap(KeyCode.Tab);
            Assert.False(root.activeSelf);
        }

        [Fact]
        public void FlightOnTheWrongVoltageGlitchesFailsAndTheOutcomeIsLimped()
        {
            MissionState mission = null;
            BatteryNode bat = null;
            SubsystemNode radio = null;
            BlueprintChecker checker = null;
            Scene(() =>
            {
                mission = Stand();
                bat = Node<BatteryNode>("Батарея", Vector3.zero);
                radio = Node<SubsystemNode>("Рация", Vector3.right);
                radio.secondsToFailAtFullMismatch = 16.2f; // 12 V for 27 V: glitch at 14.6 s, failure at 29.2 s
                checker = mission.gameObject.AddComponent<BlueprintChecker>();
                checker.links.Add(new BlueprintChecker.Link { from = bat, to = radio, wireTypeIndex = 1 });
                var music = Obj("Music").AddComponent<OutcomeMusic>();
                music.success = Resources.Load<AudioClip>("UISounds/click");
                music.limped = Resources.Load<AudioClip>("UISounds/tick");
                music.failure = Resources.Load<AudioClip>("UISounds/soft");
            });
            int degraded = 0, failed = 0;
            radio.onDegraded.AddListener(() => degraded++);
            radio.onFailed.AddListener(() => failed++);
            Lay(bat, radio, 0);
            Host.Frame();
            mission.BeginFlight();
            Host.Play(15f, 0.1f);
            Assert.Equal((1, 0), (degraded, failed));
            Assert.InRange(radio.Efficiency, 0.9f, 0.99f);
            Host.Play(15f, 0.1f);
            Assert.Equal((1, 1), (degraded, failed));
            Assert.False(radio.IsOn);
            Assert.Equal(30f, mission.FlightTime, 1);

            Assert.Equal(MissionOutcome.Limped, mission.Finish(true));
            Assert.Equal(MissionPhase.Finished, mission.Phase);
            Assert.Contains("[AudioSource] play tick volume 1.00", Log);
            Assert.Equal("Ошибки монтажа:\n• Батарея → Рация: стоит 12 В, по чертежу 27 В\n\nЖурнал полёта:\n"
                + "T+00:14  Рация: сбои в работе. Питание 12 В вместо 27 В.\n"
                + "T+00:29  Рация: отказ. Питание 12 В вместо 27 В.", checker.GetPostMortemText());
        }

        [Fact]
        public void WearOnlyInFlightPoweredAndOutsideToleranceAndEfficiencyFallsPastTheDegradePoint()
        {
            MissionState mission = null;
            BatteryNode bat = null;
            ElectricNode relay = null;
            SubsystemNode worn = null, close = null, dead = null;
            Scene(() =>
            {
                mission = Stand();
                bat = Node<BatteryNode>("Батарея", Vector3.zero);
                bat.maxOutputs = 2;
                worn = Node<SubsystemNode>("Рация", Vector3.right);
                worn.secondsToFailAtFullMismatch = 5.5555556f; // 12 V for 27 V: 0.1 per second
                close = Node<SubsystemNode>("Лампа", Vector3.left);
                close.requiredVoltage = 28f; // 27 V is within 5 %
                dead = Node<SubsystemNode>("Насос", Vector3.up);
                relay = Node<ElectricNode>("Реле", Vector3.down); // nothing feeds it
            });
            Lay(bat, worn, 0);
            Lay(bat, close, 1);
            Lay(relay, dead, 0);
            Host.Play(2f, 0.1f);
            Assert.Equal(0f, worn.Stress);

            mission.BeginFlight();
            Host.Play(5f, 0.1f);
            Assert.Equal(0.5f, worn.Stress, 2);
            Assert.Equal(1f, worn.Efficiency, 2);
            Host.Play(2.5f, 0.1f);
            Assert.Equal(0.5f, worn.Efficiency, 2);
            Assert.Equal((0f, 0f), (close.Stress, dead.Stress));

            mission.BeginAssembly();
            Host.Play(2f, 0.1f);
            Assert.Equal(0.75f, worn.Stress, 2);
            mission.BeginFlight();
            Host.Play(3f, 0.1f);
            Assert.True(worn.Failed);
            Assert.Equal(0f, worn.Efficiency);
        }

        [Fact]
        public void FinishGivesSuccessLimpedOrFailureWithTheMatchingClip()
        {
            MissionState mission = null;
            BatteryNode bat = null;
            SubsystemNode radio = null;
            Scene(() =>
            {
                mission = Stand();
                bat = Node<BatteryNode>("Батарея", Vector3.zero);
                radio = Node<SubsystemNode>("Рация", Vector3.right);
                radio.secondsToFailAtFullMismatch = 0f;
                var music = Obj("Music").AddComponent<OutcomeMusic>();
                music.success = Resources.Load<AudioClip>("UISounds/click");
                music.failure = Resources.Load<AudioClip>("UISounds/soft");
            });
            var outcomes = new List<MissionOutcome>();
            mission.onFinished.AddListener(outcomes.Add);
            Lay(bat, radio, 0);
            Host.Frame();
            mission.Finish(true);
            mission.Finish(false);
            mission.BeginFlight();
            Host.Play(3f, 0.1f);
            mission.Finish(true); // limped without its own clip plays the success one
            Assert.Equal(new[] { MissionOutcome.Success, MissionOutcome.Failure, MissionOutcome.Limped }, outcomes);
            Assert.Equal(new[] { "[AudioSource] play click volume 1.00", "[AudioSource] play soft volume 1.00", "[AudioSource] play click volume 1.00" },
                Log.FindAll(l => l.StartsWith("[AudioSource]")));
            Assert.Equal(MissionOutcome.Limped, mission.Outcome);
        }

        [Fact]
        public void LogStampCountsMinutesPastAnHour()
        {
            MissionState mission = null;
            Scene(() => mission = Stand());
            mission.BeginFlight();
            Host.Play(3725.5f, 0.5f);
            mission.AddLog("Связь");
            Assert.Equal("T+62:05  Связь", mission.Log[0]);
        }
    }
}
