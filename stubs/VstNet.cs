// Stand-in for VST.NET 1.x (Jacobi.Vst.Core and Jacobi.Vst.Framework), which no registry serves.
// It holds only the types and members that the plug-in calls or derives from, with the real
// library's namespaces and shapes, so that on Windows the real assemblies replace it unchanged.
// The host bridge is reduced to the calls that StandInHost and the example make.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Jacobi.Vst.Core.Plugin;
using Jacobi.Vst.Framework;

namespace Jacobi.Vst.Core
{
    public abstract class VstEvent
    {
    }

    public class VstMidiEvent : VstEvent
    {
        public VstMidiEvent(int deltaFrames, int noteLength, int noteOffset, byte[] midiData, short detune, byte noteOffVelocity)
        {
            Data = midiData;
        }

        public byte[] Data { get; private set; }
    }

    [Flags]
    public enum VstTimeInfoFlags
    {
        TransportPlaying = 2,
        TempoValid = 1024
    }

    public class VstTimeInfo
    {
        public double Tempo { get; set; }
        public VstTimeInfoFlags Flags { get; set; }
    }

    public enum VstPluginCategory
    {
        Synth = 2
    }

    public class VstPluginInfo
    {
        public int PluginID { get; set; }
    }

    public enum VstVirtualKey { }

    public enum VstModifierKeys { }

    public enum VstKnobMode { }
}

namespace Jacobi.Vst.Core.Plugin
{
    using Jacobi.Vst.Core;

    /// <summary>
    /// What the plug-in asks of the host: time info, and the MIDI events it sends out.
    /// </summary>
    public interface IVstHostCommandStub
    {
        VstTimeInfo GetTimeInfo(VstTimeInfoFlags filterFlags);
        bool ProcessEvents(VstEvent[] events);
    }
}

namespace Jacobi.Vst.Framework
{
    using Jacobi.Vst.Core;

    public class VstEventCollection : Collection<VstEvent>
    {
        public VstEventCollection()
        {
        }

        public VstEventCollection(IEnumerable<VstEvent> events)
        {
            AddRange(events);
        }

        public void AddRange(IEnumerable<VstEvent> events)
        {
            foreach (VstEvent e in events)
                Add(e);
        }
    }

    public interface IVstMidiProcessor
    {
        int ChannelCount { get; }
        void Process(VstEventCollection events);
    }

    public interface IVstPluginEditor
    {
        Rectangle Bounds { get; }
        void Open(IntPtr hWnd);
        void Close();
        void ProcessIdle();
        bool KeyDown(byte ascii, VstVirtualKey virtualKey, VstModifierKeys modifers);
        bool KeyUp(byte ascii, VstVirtualKey virtualKey, VstModifierKeys modifers);
        VstKnobMode KnobMode { get; set; }
    }

    public interface IVstHost
    {
        T GetInstance<T>() where T : class;
    }

    public interface IVstHostSequencer
    {
        VstTimeInfo GetTime(VstTimeInfoFlags filterFlags);
    }

    public interface IVstPlugin
    {
        IVstHost Host { get; }
        void Open(IVstHost host);
        T GetInstance<T>() where T : class;
    }

    [Flags]
    public enum VstPluginCapabilities
    {
        None = 0
    }

    public class VstProductInfo
    {
        public VstProductInfo(string product, string vendor, int version)
        {
        }
    }

    /// <summary>
    /// The host as the plug-in sees it: its sequencer (time info) and its MIDI input.
    /// </summary>
    internal class VstHost : IVstHost, IVstHostSequencer, IVstMidiProcessor
    {
        private readonly IVstHostCommandStub m_hostCmdStub;

        public VstHost(IVstHostCommandStub hostCmdStub)
        {
            m_hostCmdStub = hostCmdStub;
        }

        public T GetInstance<T>() where T : class
        {
            return this as T;
        }

        public VstTimeInfo GetTime(VstTimeInfoFlags filterFlags)
        {
            return m_hostCmdStub.GetTimeInfo(filterFlags);
        }

        public int ChannelCount
        {
            get { return 16; }
        }

        public void Process(VstEventCollection events)
        {
            VstEvent[] copy = new VstEvent[events.Count];
            events.CopyTo(copy, 0);
            m_hostCmdStub.ProcessEvents(copy);
        }
    }
}

namespace Jacobi.Vst.Framework.Plugin
{
    using Jacobi.Vst.Core;

    /// <summary>
    /// A plug-in root whose interfaces are made on first request by the Create methods.
    /// </summary>
    public abstract class VstPluginWithInterfaceManagerBase : IVstPlugin
    {
        private readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();

        protected VstPluginWithInterfaceManagerBase(string name, VstProductInfo productInfo, VstPluginCategory category,
            VstPluginCapabilities capabilities, int initialDelay, int pluginID)
        {
            PluginID = pluginID;
        }

        public int PluginID { get; private set; }
        public IVstHost Host { get; private set; }

        public virtual void Open(IVstHost host)
        {
            Host = host;
        }

        public T GetInstance<T>() where T : class
        {
            lock (m_instances)
            {
                object instance;
                if (!m_instances.TryGetValue(typeof(T), out instance))
                {
                    if (typeof(T) == typeof(IVstMidiProcessor))
                        instance = CreateMidiProcessor(null);
                    else if (typeof(T) == typeof(IVstPluginEditor))
                        instance = CreateEditor(null);
                    m_instances[typeof(T)] = instance;
                }
                return instance as T;
            }
        }

        protected virtual IVstMidiProcessor CreateMidiProcessor(IVstMidiProcessor instance)
        {
            return instance;
        }

        protected virtual IVstPluginEditor CreateEditor(IVstPluginEditor instance)
        {
            return instance;
        }
    }

    /// <summary>
    /// The command stub that the host bridge calls: it creates the plug-in, opens it on the host
    /// and hands it the host's MIDI events.
    /// </summary>
    public abstract class StdPluginCommandStub
    {
        private IVstHostCommandStub m_hostCmdStub;

        public IVstPlugin Plugin { get; private set; }

        public VstPluginInfo GetPluginInfo(IVstHostCommandStub hostCmdStub)
        {
            m_hostCmdStub = hostCmdStub;
            Plugin = CreatePluginInstance();
            VstPluginWithInterfaceManagerBase plugin = Plugin as VstPluginWithInterfaceManagerBase;
            return new VstPluginInfo { PluginID = plugin != null ? plugin.PluginID : 0 };
        }

        public void Open()
        {
            Plugin.Open(new VstHost(m_hostCmdStub));
        }

        public bool ProcessEvents(VstEvent[] events)
        {
            IVstMidiProcessor processor = Plugin.GetInstance<IVstMidiProcessor>();
            if (processor == null)
                return false;
            processor.Process(new VstEventCollection(events));
            return true;
        }

        protected abstract IVstPlugin CreatePluginInstance();
    }
}
