// Stand-in for the host's object model (system, application, editor, display, fonts):
// symbols and colours are property bags, nothing is drawn, see the README's stubs/ section.
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.esriSystem
{
    public interface UID { object Value { get; set; } }
    public class UIDClass : UID { public object Value { get; set; } }
    public interface IName { object Open(); }
}

namespace ESRI.ArcGIS.Editor
{
    public enum esriEditState { esriStateNotEditing, esriStateEditing }
    public interface IEditor { esriEditState EditState { get; } }

    public class EditorClass : IEditor
    {
        // Settable for tests, as the user starts and stops editing.
        public esriEditState EditState { get; set; }
    }
}

namespace ESRI.ArcGIS.Framework
{
    public interface IApplication { object FindExtensionByCLSID(UID extensionCLSID); }

    // For tests: the host application, with its editor extension.
    public class ApplicationClass : IApplication
    {
        public ApplicationClass() { Editor = new EditorClass(); }

        public EditorClass Editor { get; private set; }

        public object FindExtensionByCLSID(UID extensionCLSID)
        {
            // Only the exact ProgID string is matched, so any other value, including the editor's
            // GUID, gives null here. ArcObjects also finds the extension by its GUID.
            return (string)extensionCLSID.Value == "esriEditor.Editor" ? Editor : null;
        }
    }
}

namespace ESRI.ArcGIS.Display
{
    public interface IColor { }
    public interface IRgbColor : IColor { int Red { get; set; } int Green { get; set; } int Blue { get; set; } }
    public interface ISymbol { }
    public interface ISimpleMarkerSymbol : ISymbol { IColor Color { get; set; } double Size { get; set; } }
    public interface ICharacterMarkerSymbol : ISymbol
    {
        IColor Color { get; set; }
        double Size { get; set; }
        int CharacterIndex { get; set; }
        double Angle { get; set; }
        stdole.IFontDisp Font { get; set; }
    }
    public interface ISimpleLineSymbol : ISymbol { IColor Color { get; set; } double Width { get; set; } }
    public interface ISimpleFillSymbol : ISymbol { IColor Color { get; set; } ISimpleLineSymbol Outline { get; set; } }
    public interface IColorRamp { }
    public interface IAlgorithmicColorRamp : IColorRamp
    {
        int Size { get; set; }
        IColor FromColor { get; set; }
        IColor ToColor { get; set; }
        void CreateRamp(out bool ok);
    }

    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
    }

    public class SimpleMarkerSymbolClass : ISimpleMarkerSymbol
    {
        public IColor Color { get; set; }
        public double Size { get; set; }
    }

    public class CharacterMarkerSymbolClass : ICharacterMarkerSymbol
    {
        public IColor Color { get; set; }
        public double Size { get; set; }
        public int CharacterIndex { get; set; }
        public double Angle { get; set; }
        public stdole.IFontDisp Font { get; set; }
    }

    public class SimpleLineSymbolClass : ISimpleLineSymbol
    {
        public IColor Color { get; set; }
        public double Width { get; set; }
    }

    public class SimpleFillSymbolClass : ISimpleFillSymbol
    {
        public IColor Color { get; set; }
        public ISimpleLineSymbol Outline { get; set; }
    }

    public class AlgorithmicColorRampClass : IAlgorithmicColorRamp
    {
        public int Size { get; set; }
        public IColor FromColor { get; set; }
        public IColor ToColor { get; set; }
        /// <summary>
        /// Only checks that both colours are set and computes no colours. The ArcObjects ramp fills
        /// Size colours that can be read through its Colors property.
        /// </summary>
        public void CreateRamp(out bool ok) { ok = FromColor != null && ToColor != null; }
    }
}

namespace stdole
{
    public interface IFontDisp { }
    public interface StdFont { string Name { get; set; } }
    public class StdFontClass : StdFont, IFontDisp { public string Name { get; set; } }
}
