/*
 * Unpacks raw KNX bus values into the typed structures of the app interface by masking and
 * shifting bit fields.
 */
namespace IscAppConnectorHost
{
    public static class KnxValueDecoder
    {
        public static IIscAppLoaderInterfaces.DptColourRGB ParseRgb(uint rawValue)
        {
            // Only the low 24 bits are used; e.g. 0x12AB34 gives red 0x12, green 0xAB, blue 0x34.
            var red = (byte)((rawValue & 0xFF0000) >> 16);
            var green = (byte)((rawValue & 0x00FF00) >> 8);
            var blue = (byte)((rawValue & 0x0000FF) >> 00);
            return new IIscAppLoaderInterfaces.DptColourRGB(red, green, blue);    
        }

        public static IIscAppLoaderInterfaces.DptControl ParseControl(byte rawValue)
        {
            // Bit 1 - control
            var hasControl = (rawValue & 0x02) == 0x02;

            // Bit 0 - control_value
            var controlValue = (rawValue & 0x01) == 0x01;
            // E.g. 0x03 gives control true and value true; bits 2 to 7 are ignored.
            return new IIscAppLoaderInterfaces.DptControl(hasControl, controlValue);
        }

        public static IIscAppLoaderInterfaces.DptControlDimmingBlinds ParseControlDimmingBlinds(byte rawValue)
        {
            // Bit 3 - control
            var hasControl = (rawValue & 0x08) == 0x08;

            // Bit 0..2 - control_value
            var stepCode = (byte)(rawValue & 0x07);
            // E.g. 0x0B gives control true and step code 3.
            return new IIscAppLoaderInterfaces.DptControlDimmingBlinds(hasControl, stepCode);
        }

        public static IIscAppLoaderInterfaces.DptSceneInfo ParseSceneInfo(byte rawValue)
        {
            // Bits 0 to 5, so the scene number ranges 0 to 63; bit 7 is ignored, and e.g. 0x45
            // gives active, scene 5.
            var sceneNumber = (byte)(rawValue & 0x3F);
            var activityState = (rawValue & 0x40) == 0x40;
            return new IIscAppLoaderInterfaces.DptSceneInfo(activityState, sceneNumber);
        }

        public static IIscAppLoaderInterfaces.DptSceneControl ParseSceneControl(byte rawValue)
        {
            var sceneNumber = (byte)(rawValue & 0x3F);
            // Bit 6 is ignored here; e.g. 0x81 gives learn true, scene 1.
            var learn = (rawValue & 0x80) > 0;

            return new IIscAppLoaderInterfaces.DptSceneControl(learn, sceneNumber);
        }
    }
}
