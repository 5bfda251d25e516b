/*
 * Captures one SolidWorks part, or one component of an assembly, as a set of measurements: a name
 * with its configuration, volume, surface area, bounding-box extents and material. The part
 * constructor reads mass properties and the box from the model document. The component constructor
 * reads them from the component's body and box. Both scale the API's metre-based values to
 * millimetres. Equals compares these measurements within a tolerance, and UpdateData copies them
 * from another instance. Setting a model or assembly document also passes it to the global event
 * handler for event attachment.
 */
using Microsoft.CSharp.RuntimeBinder;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace SelraLor
{
    /// <summary>
    /// Plain data holder with an extension, a drive id and an id, all defaulting to "".
    /// </summary>
    public class SWXImmersiveMakeUpload
    {
        public string ext { get; set; } = "";
        public string driveId { get; set; } = "";
        public string id { get; set; } = "";


    }

	public class SWXImmersiveMakeModel 
	{
		private String mFilePathName = "";
        public string name { get; set; } = "";
		/// <summary>
		/// Each instance gets a new GUID; Equals and UpdateData ignore it.
		/// </summary>
		public string id { get; set; } = System.Guid.NewGuid().ToString();
		
        private bool mIsPart = false;
        private String mAssemblyFilePathName = "";
        private String mDriveID = "";
        public string unit { get; set; } = "";
        public string material { get; set; } = "";
        public string configuration { get; set; } = "";
        public double volume { get; set; } = 0;
        public double surface { get; set; } = 0;
        /// <summary>
        /// Extents along x, y and z in millimetres; all three stay 0 when the API returns no box.
        /// </summary>
        public double[] boundingbox { get; set; } = new double[3];
        private SolidWorks.Interop.sldworks.ModelDoc2 mModel = null;
        private SolidWorks.Interop.sldworks.AssemblyDoc mAssembly = null;
        private SolidWorks.Interop.sldworks.Component2 mComponent = null;
        private String mComponentName = null;
        swLengthUnit_e mLengthUnit;
        /// <summary>
        /// Builds from a part document; the later cast to PartDoc throws if the model is not a
        /// part.
        /// </summary>
        public SWXImmersiveMakeModel(SolidWorks.Interop.sldworks.ModelDoc2 iModel)
		{
            mIsPart = true;
            SetModelDoc(iModel);
            mFilePathName = mModel.GetPathName();
            name = System.IO.Path.GetFileNameWithoutExtension(mFilePathName);
            mLengthUnit = (swLengthUnit_e)mModel.LengthUnit;
            unit = ConvertUnitToString(mLengthUnit);
            unit = "mm"; // always export as mm
            ModelDocExtension ext = mModel.Extension;
            int status = 0;
            // The mass-property array holds volume at index 3 and surface area at index 4, in
            // cubic and square metres.
            dynamic value = ext.GetMassProperties(1,ref status);
            double[] mp_rawvec = value;
            if (mp_rawvec != null)
            {
                // Example: 1e-6 m³ becomes 1e-6 × 1e9 = 1000 mm³.
                volume = mp_rawvec[3] * 1000 * 1000 * 1000;
                surface = mp_rawvec[4] * 1000 * 1000;
            }
            var doc = (SolidWorks.Interop.sldworks.PartDoc)(mModel);
            dynamic result = doc.GetPartBox(true);
            double[] resultData = result;
            if (resultData != null && resultData.Length == 6)
            {
                for (int i = 0; i < 3; i++)
                {
                    // The box array is [xmin, ymin, zmin, xmax, ymax, zmax] in metres. Example: x
                    // from 0 to 0.05 gives 50 mm.
                    boundingbox[i] = Math.Abs(resultData[i + 3] - resultData[i]) * 1000;
                }
            }
    
            object[] bodies = doc.GetBodies2((int)swBodyType_e.swSolidBody, true);
            if (bodies != null && bodies.Length >0 )
            {
                // Only the first solid body's material is taken; with no solid bodies material
                // stays "".
                material = ((Body2)bodies[0]).GetMaterialIdName();
            }
            var configManager = mModel.ConfigurationManager;
            var config = configManager.ActiveConfiguration;
            configuration = config.Name;
            // Example: file "bracket" with configuration "Default" gives name "bracket(Default)".
            name = name + "(" + configuration + ")";
        }
        /// <summary>
        /// Builds from an assembly component. Mass properties come from the component's body using
        /// the model's density preference. The path is the component's file, and name gets the
        /// referenced configuration appended.
        /// </summary>
        public SWXImmersiveMakeModel(AssemblyDoc iAssem, Component2 iComp)
        {
            mIsPart = false;
            SetAssemblyDoc(iAssem);
            mComponent = iComp;
            mComponentName = iComp.Name2;
            mFilePathName = mComponent.GetPathName();
            mAssemblyFilePathName = ((ModelDoc2)mAssembly).GetPathName();
            SetModelDoc(mComponent.GetModelDoc2());

            name = System.IO.Path.GetFileNameWithoutExtension(mFilePathName);
            
            mLengthUnit = (swLengthUnit_e)mModel.LengthUnit;
            unit = ConvertUnitToString(mLengthUnit);
            unit = "mm"; // always export as mm
            Body2 body = iComp.GetBody();
            double p_Density = mModel.GetUserPreferenceDoubleValue((int)swUserPreferenceDoubleValue_e.swMaterialPropertyDensity);
            // A component without a body keeps volume and surface at 0.
            if (body != null)
            {
                dynamic value = body.GetMassProperties(p_Density);
                double[] mp_rawvec = value;
                if (mp_rawvec != null)
                {
                    volume = mp_rawvec[3] * 1000 * 1000 *1000;
                    surface = mp_rawvec[4] * 1000 * 1000;

                }
            }
            dynamic box = iComp.GetBox(false, false);
            double[] result = box;
            if (result != null && result.Length == 6)
            {
                for (int i = 0; i < 3; i++)
                {
                    boundingbox[i] = Math.Abs(result[i + 3] - result[i]) * 1000;
                }
            }

            material = iComp.GetMaterialIdName();
            configuration = iComp.ReferencedConfiguration;
            name = name + "(" + configuration + ")";
        }
        public bool IsPart()
        {
            return mIsPart;
        }
        /// <summary>
        /// Non-model objects and null compare unequal; real comparison is in the typed overload.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            SWXImmersiveMakeModel p = obj as SWXImmersiveMakeModel;
            if ((System.Object)p == null)
            {
                return false;
            }
            return Equals(p);
        }
        bool isSameValue(double v1, double v2)
        {
            // Absolute tolerance of 1e-9 in the stored millimetre units.
            return Math.Abs(v1 - v2) < 0.000000001;
        }

        /// <summary>
        /// Compares only the first three entries, so both arrays need at least three elements.
        /// </summary>
        public bool isSameBox(double[] box1, double[] box2)
        {
            bool ret = true;
            for (int i = 0; i < 3; i++)
            {
                if (!isSameValue(box1[i], box2[i]))
                {
                    ret = false;
                    return ret;
                }
            }
            return ret;
        }
        public bool isSameVolume(double v1, double v2)
        {
            return isSameValue(v1, v2);
        }
        public bool isSameSurface(double v1, double v2)
        {
            return isSameValue(v1, v2);
        }
        public bool Equals(SWXImmersiveMakeModel other)
        {
            if (other == null)
            {
                return false;
            }
            // Material, id and document references take no part in equality; name already carries
            // the configuration.
            if (name == other.name && unit == other.unit && configuration == other.configuration && isSameVolume(volume, other.volume) && isSameSurface(surface, other.surface) && isSameBox(boundingbox, other.boundingbox))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies measurements, name, material and unit; id, configuration and the document and
        /// component references stay unchanged.
        /// </summary>
        public void UpdateData(SWXImmersiveMakeModel other)
        {
            for (int i = 0; i < 3; i++)
                boundingbox[i] = other.boundingbox[i];
            material = other.material;
            name = other.name;
            surface = other.surface;
            unit = other.unit;
            volume = other.volume;
        }
        public void SetDriveID(string iID)
        {
            mDriveID = iID;
        }
        public string GetPathName()
        {
            return mFilePathName;
        }
        public string GetAssemblyPathName()
        {
            return mAssemblyFilePathName;
        }
        public string GetComponentName()
        {
            return mComponentName;
        }
        public void SetComponentName(string iComponentName)
        {
            mComponentName = iComponentName;
        }
        public ModelDoc2 GetModelDoc()
        {
            return mModel;
        }
        public void SetModelDoc(ModelDoc2 iModelDoc)
        {
            mModel = iModelDoc;
            // Every model document set here is passed to the global handler's
            // AttachEventsToDocument.
            SldWorksEventHandlerGlobal.mSWEventHandler.AttachEventsToDocument(mModel);
        }
        public Component2 GetComponent()
        {
            return mComponent;
        }
        public void SetComponent(Component2 iComp)
        {
            mComponent = iComp;
        }
        public AssemblyDoc GetAssemblyDoc()
        {
            return mAssembly;
        }
        public void SetAssemblyDoc(AssemblyDoc iAssemDoc)
        {
            mAssembly = iAssemDoc;
            // Passes the assembly, cast to ModelDoc2, to the same global handler.
            SldWorksEventHandlerGlobal.mSWEventHandler.AttachEventsToDocument((ModelDoc2)mAssembly);
        }
        /// <summary>
        /// Maps SolidWorks length units to labels; any other unit gives "". The constructors then
        /// overwrite the result with "mm".
        /// </summary>
        public string ConvertUnitToString(swLengthUnit_e iUnit)
        {
            string unitStr = "";
            switch (iUnit)
            {
                case swLengthUnit_e.swFEET:
                    {
                        unitStr = "feet";
                        break;
                    }
                case swLengthUnit_e.swCM:
                    {
                        unitStr = "cm";
                        break;
                    }
                case swLengthUnit_e.swMM:
                    {
                        unitStr = "mm";
                        break;
                    }
                case swLengthUnit_e.swINCHES:
                    {
                        unitStr = "inch";
                        break;
                    }
                case swLengthUnit_e.swMETER:
                    {
                        unitStr = "meter";
                        break;
                    }
                case swLengthUnit_e.swMICRON:
                    {
                        unitStr = "micron";
                        break;
                    }
                case swLengthUnit_e.swNANOMETER:
                    {
                        unitStr = "nanometer";
                        break;
                    }
                default:
                    break;
            }
            return unitStr;
        }
	}
}
