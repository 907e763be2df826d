/*
 * Lazily loads the EpointCaDotNet assembly from the program folder and creates the IPdf
 * implementation selected by SignatureCheckType, shared as one static instance. A helper makes a
 * uniquely named working copy of a PDF under a filetemp subfolder.
 */
using EpointCaDotNet;
using MessageObject;
using MessageObject.Bizlogic;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace IPCCheckServer.SignCheck
{
	/// <summary>
	/// 验章控件工厂类
	/// </summary>
	public class SignControl
	{
		private static Epoint.ZTB.WebControls.EpDocShowCtl.IPdf m_Instance = null;
		public static Epoint.ZTB.WebControls.EpDocShowCtl.IPdf Instance
		{
			get
			{

				if (m_Instance == null)
				{
					// Loaded by path from Application.StartupPath, so the DLL must sit beside the
					// executable.
					var assemblyPath = Application.StartupPath + "\\EpointCaDotNet.dll";
					var assembly = Assembly.LoadFrom(assemblyPath);
					string signatureCheckType = DetectionContext.Instance.SignatureCheckType;
					// The + is reflection's nested-type separator: a SignatureCheckType of "A"
					// selects the class PDFA nested in EpDocShowCtl.
					string typeName = "Epoint.ZTB.WebControls.EpDocShowCtl+PDF" + signatureCheckType;
					Type t = assembly.GetType(typeName);
					if (t != null)
					{
						m_Instance = t.Assembly.CreateInstance(typeName) as Epoint.ZTB.WebControls.EpDocShowCtl.IPdf;
					}
					else
					{ 
                        // An unknown type throws on every read, since m_Instance stays null.
                        throw new Exception("m_Instance == null");
                    }
				}
				return m_Instance;
			}
		}

        /// <summary>
        /// Makes the same GUID-named filetemp copy as DoJob's CopyPDFFile and returns the new path.
        /// </summary>
        public string CopyPDFFile(string dicPath, string fileName)
        {
            string result = Path.Combine(dicPath, fileName);
            FileInfo fileInfo = new FileInfo(result);

            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }

            FileOpi.CreateDir(fileInfo.DirectoryName + "\\filetemp\\", false);
            string newFileName = fileInfo.DirectoryName + "\\filetemp\\" + Guid.NewGuid().ToString() + ".pdf";
            File.Copy(result, newFileName);

            return newFileName;
        }

    }
}
