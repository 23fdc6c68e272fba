// Circuit issue: the assembly stand (C1 wiring, C2 power, C3 blueprint test) and the mission (C4).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

namespace JamGame.Tests
{
    /// <summary>
    /// Fixtures for the assembly stand. Stand stores the mission, battery and radio in fields that
    /// every test reuses.
    /// </summary>
    public class CircuitTests : EngineTest
    {
        /// <summary>
        /// Set by Stand inside the Scene callback, so these are valid only after Stand returns.
        /// </summary>
        MissionState _mission;
        BatteryNode _bat;
        SubsystemNode _radio;

        /// <summary>
        /// Each node is a 0.3 m box collider. Its displayName is the text that appears in the
        /// refusal messages, blueprint lines and log lines asserted below.
        /// </summary>
        static T Node<T>(string name, Vector3 position) where T : ElectricNode
        {
            var node = Box(name, position, Vector3.one * 0.3f).gameObject.AddComponent<T>();
            node.displayName = name;
            return node;
        }

        /// <summary>The stand (electric system, wire catalog, wire builder, mission), the player with
        /// the circuit interactor, a battery 2 m ahead of the eyes and a 27 V radio 45° to the right.</summary>
        void Stand(System.Action more = null) => Scene(() =>
        {
            Ground();
            // The interactor sits on the player object, so aiming follows the player's look.
            Player(Vector3.zero).gameObject.AddComponent<CircuitInteractor>();
            var go = Obj("Stand");
            go.AddComponent<ElectricSystem>();
            go.AddComponent<WireCatalog>();
            // The HDRP unlit shader is used because the tests read the preview and wire colours
            // from its _UnlitColor property.
            go.AddComponent<WireBuilder>().wireMaterial = new Material(Shader.Find("HDRP/Unlit"));
            _mission = go.AddComponent<MissionState>();
            // The battery at (0, 1.6, 2) is straight ahead at eye height. The radio at (2, 1.6, 2)
            // is atan(2/2) = 45° to the right, which is why Aim(45f) moves the aim from one to the
            // other.
            _bat = Node<BatteryNode>("Батарея", new Vector3(0f, 1.6f, 2f));
            _radio = Node<SubsystemNode>("Рация", new Vector3(2f, 1.6f, 2f));
            // The extra setup runs inside the same Scene callback, after the stand exists, so it
            // can find the WireBuilder and the nodes.
            more?.Invoke();
        });

        /// <summary>
        /// Adds the checker to the mission's object and turns each tuple into a link. The int is
        /// the wire type index, the same one Lay selects.
        /// </summary>
        BlueprintChecker Checker(params (ElectricNode from, ElectricNode to, int type)[] links)
        {
            var checker = _mission.gameObject.AddComponent<BlueprintChecker>();
            foreach (var l in links) checker.links.Add(new BlueprintChecker.Link { from = l.from, to = l.to, wireTypeIndex = l.type });
            return checker;
        }

        /// <summary>
        /// With limped false the limped clip is null. The finish test shows that a limped outcome
        /// then plays the success clip.
        /// </summary>
        static void Music(bool limped)
        {
            var music = Obj("Music").AddComponent<OutcomeMusic>();
            music.success = Resources.Load<AudioClip>("UISounds/click");
            music.limped = limped ? Resources.Load<AudioClip>("UISounds/tick") : null;
            music.failure = Resources.Load<AudioClip>("UISounds/soft");
        }

        /// <summary>
        /// Selects the type, then marks from and finishes on to. It returns the newest output wire
        /// of from, so it assumes the link was accepted.
        /// </summary>
        static ElectricWire Lay(ElectricNode from, ElectricNode to, int type)
        {
            WireBuilder.Instance.SelectType(type);
            WireBuilder.Instance.StartOrFinishWire(from);
            WireBuilder.Instance.StartOrFinishWire(to);
            return from.outputWires[^1];
        }

        /// <summary>
        /// Mouse1 is the right mouse button.
        /// </summary>
        static void RightClick() => Tap(KeyCode.Mouse1);

        /// <summary>
        /// Look input is halved because one unit of Look yaw turns the player two degrees, as the
        /// build tests show. Aim(45f) therefore turns 45°.
        /// </summary>
        static void Aim(float yaw) { Host.Look(yaw / 2f, 0f); Host.Frame(); }

        [Fact]
        public void KeysAndRightClicksLayAWireBetweenAimedNodesAndZUndoesIt()
        {
            Transform outPort = null, inPort = null;
            Stand(() =>
            {
                // The prefab is placed 10 m below the floor. Its onBrightness of 2 scales the red
                // (1, 0.2, 0.2) to the (2, 0.4, 0.4) checked on the finished wire.
                var prefab = Obj("WirePrefab", new Vector3(0f, -10f, 0f)).AddComponent<ElectricWire>();
                prefab.onBrightness = 2f;
                Object.FindFirstObjectByType<WireBuilder>().wirePrefab = prefab.gameObject;
                // The ports are children of the nodes, so the wire ends are checked against port
                // positions rather than node centres.
                outPort = Obj("Out", new Vector3(0.1f, 1.7f, 1.8f), _bat.transform).transform;
                inPort = Obj("In", new Vector3(1.9f, 1.7f, 1.8f), _radio.transform).transform;
                _bat.outputPorts.Add(outPort);
                _radio.inputPorts.Add(inPort);
                Box("Zone", new Vector3(0f, 1.6f, 1f), Vector3.one).isTrigger = true; // the aim passes triggers
                Box("Glass", new Vector3(0f, 1.6f, 1.6f), new Vector3(4f, 1f, 0.02f)).gameObject.layer = 8;
                Object.FindFirstObjectByType<CircuitInteractor>().nodeMask = ~(1 << 8); // and the glass
            });
            Host.Frame();
            // Alpha2 selects the second wire type, index 1: the red 27 V wire seen in the label
            // and the blueprint.
            Host.Press(KeyCode.Alpha2);
            RightClick();
            // The preview is found by its object name among all LineRenderers in the scene.
            var preview = System.Array.Find(Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None), l => l.name == "WirePreview");
            Assert.Equal(outPort.position, preview.GetPosition(0));
            // The glass is 0.02 m thick and centred at z 1.6, so its near face is at 1.59.
            Assert.Equal(1.59f, preview.GetPosition(1).z, 3); // the aimed point on the glass
            Assert.Equal(new Color(1f, 0.2f, 0.2f), preview.sharedMaterial.GetColor("_UnlitColor"));
            // Turning 45° puts the radio under the aim, and the second right click finishes the
            // wire there.
            Aim(45f);
            RightClick();

            ElectricWire wire = _bat.outputWires[0];
            Assert.Same(_radio, wire.to);
            Assert.Equal((27f, "27 В"), (wire.voltage, wire.label));
            var line = wire.GetComponent<LineRenderer>();
            Assert.Equal(outPort.position, line.GetPosition(0));
            Assert.Equal(inPort.position, line.GetPosition(1));
            var block = new MaterialPropertyBlock();
            line.GetPropertyBlock(block);
            Assert.Equal(new Color(2f, 0.4f, 0.4f, 1f), block.GetColor("_UnlitColor")); // the prefab's glow, source powered

            // Z undoes the wire: the object is destroyed and both nodes' link lists are emptied.
            Tap(KeyCode.Z);
            Assert.True(wire == null);
            Assert.Empty(_bat.outputs);
            Assert.Empty(_radio.inputs);

            // Reverse order: the radio (no outputs) is marked by its input; a click on empty space
            // drops the mark.
            RightClick();
            // The aim still rests on the radio, so the click just before this line marked it.
            // Another 45° points at empty space.
            Aim(45f);
            RightClick();
            Assert.False(WireBuilder.Instance.IsPending);
            // Turning back by 45° twice returns first to the radio, which is marked again, and
            // then to the battery. The wire still runs battery → radio whichever end is clicked
            // first.
            Aim(-45f);
            RightClick();
            Aim(-45f);
            RightClick();
            Assert.Same(_radio, _bat.outputWires[0].to);
        }

        [Fact]
        public void WiringRefusalsPortLimitsAndEditingOnlyInAssembly()
        {
            ElectricNode relay = null, relay2 = null;
            Stand(() =>
            {
                // The relays stand away from the aim and are used only through direct calls. As
                // the messages show, each accepts one input and one output.
                relay = Node<ElectricNode>("Реле", new Vector3(5f, 0f, 5f));
                relay2 = Node<ElectricNode>("Реле2", new Vector3(6f, 0f, 5f));
            });
            var said = new List<string>();
            WireBuilder.Instance.Message += said.Add;
            Host.Frame();

            // ValidateConnectionTo is called on the source with the target as its argument. It
            // returns the refusal text, which names the node whose limit is hit.
            Assert.Equal("Нельзя подключить узел к самому себе", relay.ValidateConnectionTo(relay));
            Lay(_bat, relay, 0);
            Lay(relay, relay2, 0);
            Assert.Equal("У 'Батарея' нет свободных выходов (макс. 1)", _bat.ValidateConnectionTo(relay2));
            Assert.Equal("У 'Реле' нет свободных входов (макс. 1)", relay2.ValidateConnectionTo(relay));
            relay.maxInputs = 2;
            // Once relay accepts two inputs, the existing relay → relay2 wire makes the reverse
            // link count as a duplicate.
            Assert.Equal("Эти узлы уже соединены", relay2.ValidateConnectionTo(relay));

            // A node with no free output is marked by its free input; a refused target keeps the mark.
            WireBuilder.Instance.StartOrFinishWire(_radio);
            // The radio is marked by its free input. The battery's only output is taken, so the
            // refusal arrives through Message and the mark stays for relay2 to finish.
            WireBuilder.Instance.StartOrFinishWire(_bat);
            Assert.Equal("У 'Батарея' нет свободных выходов (макс. 1)", said[^1]);
            WireBuilder.Instance.StartOrFinishWire(relay2);
            Assert.Same(_radio, relay2.outputWires[0].to);
            // The radio's one input is now used, so marking it again is refused with a different
            // message.
            WireBuilder.Instance.StartOrFinishWire(_radio);
            Assert.Equal("У «Рация» нет свободных разъёмов", said[^1]);
            // Marking relay and then choosing the same node again drops the mark.
            WireBuilder.Instance.StartOrFinishWire(relay);
            Assert.True(WireBuilder.Instance.IsPending);
            WireBuilder.Instance.StartOrFinishWire(relay);
            Assert.False(WireBuilder.Instance.IsPending);

            // Outside Assembly keys and clicks do nothing (the aim is on the battery).
            _mission.BeginTest();
            // The message count is stored so the check below can show that keys and clicks outside
            // Assembly raise no message. The type index stays 0, and relay2 still has one wire.
            int count = said.Count;
            Tap(KeyCode.Alpha3);
            Tap(KeyCode.Z);
            RightClick();
            Assert.Equal(0, WireBuilder.Instance.SelectedIndex);
            Assert.Single(relay2.outputWires);
            Assert.Equal(count, said.Count);
        }

        [Fact]
        public void BatteryPowersTheSubsystemThroughTheWireAndPowerChangeFiresOnce()
        {
            Stand();
            var changes = new List<bool>();
            _radio.onPowerChanged.AddListener(changes.Add);
            // Type 1 is 27 V, matching the radio's requirement.
            ElectricWire wire = Lay(_bat, _radio, 1);
            Host.Frame();
            Assert.True(_bat.IsPowered);
            Assert.False(_radio.IsPowered); // decided from the source's state of the last tick
            // Half a second lets the radio pick up the battery's state. onPowerChanged fires once,
            // with true.
            Host.Play(0.5f);
            Assert.True(_radio.IsOn);
            Assert.Equal(new[] { true }, changes);

            // Undoing the wire cuts the power, and the event fires again, with false.
            WireBuilder.Instance.UndoLast();
            Host.Play(0.5f);
            Assert.True(wire == null);
            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public void TestButtonReportsTheMissingLinkThenPasses()
        {
            SubsystemNode lamp = null;
            BlueprintChecker checker = null;
            TextMeshProUGUI prompt = null, blueprint = null, selected = null, message = null;
            GameObject root = null;
            Stand(() =>
            {
                // The player's prompt shows the text of the TestButton it is aiming at.
                Object.FindFirstObjectByType<FPSController>().promptText = prompt = Ui<TextMeshProUGUI>("Prompt", 640, 100, 400, 40);
                // The battery needs two outputs, one for each blueprint link.
                _bat.maxOutputs = 2;
                lamp = Node<SubsystemNode>("Лампа", new Vector3(7f, 0f, 5f));
                // The blueprint asks for a red 27 V wire to the radio and a blue 12 V wire to the
                // lamp. The tablet lists them in this order.
                checker = Checker((_bat, _radio, 1), (_bat, lamp, 0));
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
            _mission.onPhaseChanged.AddListener(phases.Add);
            Host.Frame();
            Assert.Equal("1. Батарея → Рация: <color=#FF3333>красный, 27 В</color>\n"
                + "2. Батарея → Лампа: <color=#4080FF>синий, 12 В</color>", blueprint.text);

            Lay(_bat, _radio, 1);
            Assert.Equal("Провод: <color=#FF3333>красный, 27 В</color>", selected.text);
            Assert.Equal("Батарея → Рация: 27 В", message.text);
            // The wire message clears within 3 s.
            Host.Play(3f);
            Assert.Equal("", message.text);
            Assert.Equal("[E] Проверить схему", prompt.text);
            // The test button at z 1.5 lies between the player and the battery, so E presses it.
            // The failed run enters Test and returns to Assembly.
            Tap(KeyCode.E);
            Assert.Equal("Нет провода: Батарея → Лампа", failed);
            Assert.Equal(new[] { MissionPhase.Test, MissionPhase.Assembly }, phases);

            // With both links laid the run passes and the phase stays Test. The button's prompt is
            // hidden outside Assembly.
            Lay(_bat, lamp, 0);
            Tap(KeyCode.E);
            Assert.Equal(1, passed);
            Assert.Equal(MissionPhase.Test, _mission.Phase);
            Assert.False(prompt.gameObject.activeSelf); // the button is off outside Assembly
            // Tab hides the tablet root.
            Tap(KeyCode.Tab);
            Assert.False(root.activeSelf);
        }

        [Fact]
        public void FlightOnTheWrongVoltageGlitchesFailsAndTheOutcomeIsLimped()
        {
            BlueprintChecker checker = null;
            Stand(() =>
            {
                _radio.secondsToFailAtFullMismatch = 16.2f; // 12 V for 27 V: glitch at 14.6 s, failure at 29.2 s
                checker = Checker((_bat, _radio, 1));
                Music(true);
            });
            int degraded = 0, failed = 0;
            _radio.onDegraded.AddListener(() => degraded++);
            _radio.onFailed.AddListener(() => failed++);
            Lay(_bat, _radio, 0);
            Host.Frame();
            // BeginFlight starts the wear. Stepping 0.1 s at a time puts the 14.6 s glitch inside
            // the first 15 s and the 29.2 s failure inside the second.
            _mission.BeginFlight();
            Host.Play(15f, 0.1f);
            Assert.Equal((1, 0), (degraded, failed));
            Host.Play(15f, 0.1f);
            Assert.Equal((1, 1), (degraded, failed));
            Assert.False(_radio.IsOn);

            // A mission finished as a success with a failed subsystem counts as Limped, and the
            // limped clip (tick) plays.
            Assert.Equal(MissionOutcome.Limped, _mission.Finish(true));
            Assert.Equal(MissionPhase.Finished, _mission.Phase);
            Assert.Contains("[AudioSource] play tick volume 1.00", Log);
            // The mission stamps show whole seconds, so 14.6 s appears as 00:14 and 29.2 s as
            // 00:29.
            Assert.Equal("Ошибки монтажа:\n• Батарея → Рация: стоит 12 В, по чертежу 27 В\n\nЖурнал полёта:\n"
                + "T+00:14  Рация: сбои в работе. Питание 12 В вместо 27 В.\n"
                + "T+00:29  Рация: отказ. Питание 12 В вместо 27 В.", checker.GetPostMortemText());
        }

        [Fact]
        public void WearOnlyInFlightPoweredAndOutsideToleranceAndEfficiencyFallsPastTheDegradePoint()
        {
            ElectricNode relay = null;
            SubsystemNode close = null, dead = null;
            Stand(() =>
            {
                _bat.maxOutputs = 2;
                _radio.secondsToFailAtFullMismatch = 5.5555556f; // 12 V for 27 V: 0.1 per second
                close = Node<SubsystemNode>("Лампа", Vector3.left);
                close.requiredVoltage = 28f; // 27 V is within 5 %
                dead = Node<SubsystemNode>("Насос", Vector3.up);
                relay = Node<ElectricNode>("Реле", Vector3.down); // nothing feeds it
            });
            // The radio gets a mismatched 12 V wire. The lamp gets 27 V, within its tolerance. The
            // pump hangs off a relay that nothing powers.
            Lay(_bat, _radio, 0);
            Lay(_bat, close, 1);
            Lay(relay, dead, 0);
            // Stress stays 0 before the flight, even on a mismatch.
            Host.Play(2f, 0.1f);
            Assert.Equal(0f, _radio.Stress);

            _mission.BeginFlight();
            // Five seconds at 0.1 per second gives a stress of 0.5 with full efficiency. After 2.5
            // s more the stress is 0.75 and the efficiency 0.5. The three checks fit a linear fall
            // from stress 0.5 to 1.
            Host.Play(5f, 0.1f);
            Assert.Equal(0.5f, _radio.Stress, 2);
            Assert.Equal(1f, _radio.Efficiency, 2);
            Host.Play(2.5f, 0.1f);
            Assert.Equal(0.5f, _radio.Efficiency, 2);
            Assert.Equal((0f, 0f), (close.Stress, dead.Stress));

            // Back in Assembly the wear pauses, and the stress stays 0.75 over 2 s.
            _mission.BeginAssembly();
            Host.Play(2f, 0.1f);
            Assert.Equal(0.75f, _radio.Stress, 2);
            _mission.BeginFlight();
            // Three more flight seconds would add 0.3, taking the stress past 1. The radio fails
            // and its efficiency drops to 0.
            Host.Play(3f, 0.1f);
            Assert.Equal((true, 0f), (_radio.Failed, _radio.Efficiency));
        }

        [Fact]
        public void FinishGivesSuccessLimpedOrFailureWithTheMatchingClip()
        {
            Stand(() =>
            {
                // With zero seconds the mismatched radio has failed by the end of the 3 s flight,
                // so the third Finish gives Limped.
                _radio.secondsToFailAtFullMismatch = 0f;
                Music(false);
            });
            var outcomes = new List<MissionOutcome>();
            _mission.onFinished.AddListener(outcomes.Add);
            Lay(_bat, _radio, 0);
            Host.Frame();
            // Before the flight, success yields Success and failure yields Failure.
            _mission.Finish(true);
            _mission.Finish(false);
            _mission.BeginFlight();
            Host.Play(3f, 0.1f);
            _mission.Finish(true); // limped without its own clip plays the success one
            Assert.Equal(new[] { MissionOutcome.Success, MissionOutcome.Failure, MissionOutcome.Limped }, outcomes);
            // The third word of each AudioSource log line is the clip name.
            Assert.Equal(new[] { "click", "soft", "click" }, Log.FindAll(l => l.StartsWith("[AudioSource]")).ConvertAll(l => l.Split(' ')[2]));
        }

        [Fact]
        public void LogStampCountsMinutesPastAnHour()
        {
            Stand();
            _mission.BeginFlight();
            // 3725.5 s is 62 min 5.5 s. The stamp counts minutes past 60 instead of rolling them
            // into hours, and it drops the half second.
            Host.Play(3725.5f, 0.5f);
            _mission.AddLog("Связь");
            Assert.Equal("T+62:05  Связь", _mission.Log[0]);
        }
    }
}
