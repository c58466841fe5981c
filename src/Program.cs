/*
 * Copies a freshly built binary into a deployment folder, driven by six build-macro arguments and
 * a two-line config file that sits next to this tool. The config's first line is the root that
 * holds the zbin build folders, and its second line is the base deployment directory. The toolset
 * picks a suffix for the deployment folder, and the platform may add "x64". Of the two possible
 * build-folder layouts, the one that exists is used; if both exist, the one created later wins.
 */
using System;
using System.IO;

namespace copy2execute
{

    class Program
    {
        static void Main(string[] args)
        {
            String tgt, pt, cfg, ptfm, tgtext, exepath;

            // Exactly six arguments are required, so both more and fewer stop the run.
            if (args.Length != 6)
            {
                Console.WriteLine("参数不足。请重新配置{0}", "（例如：$(ProjectName) $(PlatformToolset) $(Configuration) $(Platform) $(TargetExt) exepath.txt）");
                return;
            }

            //输入 $(ProjectName)    $(PlatformToolset)   $(Configuration)   $(Platform)     $(TargetExt)
            //比如 OpenAL32		    v90			          Release           Win32         .dll
            tgt = args[0];
            pt = args[1];
            cfg = args[2];
            ptfm = args[3];
            tgtext = args[4];
            exepath = args[5];

            // The config file is found relative to this tool's own directory, not the current
            // working directory.
            string thispath = System.Reflection.Assembly.GetEntryAssembly().Location;//this exe path
            thispath = Path.GetDirectoryName(thispath);
            exepath = thispath + "\\" + exepath;

            thispath = Path.GetDirectoryName(thispath) + "\\";
            Console.WriteLine("参数列表：{0}    {1}    {2}    {3}    {4}    {5}", tgt, pt, cfg, ptfm, tgtext, exepath);


            if (!File.Exists(exepath))
            {
                Console.WriteLine(exepath + "文件未找到。");
                return;
            }
            StreamReader fsr = new StreamReader(exepath);
            // The config's first line replaces the earlier value of thispath and becomes the root
            // prefix for the zbin folders. It is joined directly before "zbin", so it must end
            // with a path separator.
            thispath = fsr.ReadLine();
            if (thispath == null)
            {
                fsr.Close();
                Console.WriteLine(exepath + "文件错误。");
                return;
            }

            // The second line is required. A file with only one line is reported as an error.
            string exeTgtfilepath = fsr.ReadLine();//eg:C:\Program Files (x86)\Windows Kits\10\App Certification Kit
            fsr.Close();
            if (exeTgtfilepath != null)
            {
                exeTgtfilepath = exeTgtfilepath + "\\sys";
            }
            else
            {
                Console.WriteLine(exepath + "文件错误。");
                return;
            }

            // Toolset names are compared case-insensitively, and any unlisted toolset falls
            // through to suffix "23". For example, second line "D:\Game" with "v90" and "Win32"
            // gives "D:\Game\sys18\".
            if (string.Compare(pt, "v80", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "17";
            }
            else if (string.Compare(pt, "v90", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "18";
            }
            else if (string.Compare(pt, "v100", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "19";
            }
            else if (string.Compare(pt, "v110", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "20";
            }
            else if (string.Compare(pt, "v140", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "21";
            }
            else if (string.Compare(pt, "v140R22", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "22";
            }
            else if (string.Compare(pt, "v141", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "2021";
            }
            else
            {
                exeTgtfilepath = exeTgtfilepath + "23";
            }            


            // Only "x64" adds a platform suffix, so "v141" with "x64" gives "D:\Game\sys2021x64\".
            if (string.Compare(ptfm, "x64", true) == 0)
            {
                exeTgtfilepath = exeTgtfilepath + "x64";
            }

            exeTgtfilepath = exeTgtfilepath + "\\";

            // The two candidate build layouts differ only by the trailing "-[]-[]" in the folder
            // name, for example "zbin\[Release]-[Win32]-[v90]\OpenAL32.dll".
            string tgtfilepath1 = String.Format("{0}zbin\\[{1}]-[{2}]-[{3}]\\{4}{5}", thispath,
                cfg, ptfm, pt, tgt, tgtext);

            string tgtfilepath2 = String.Format("{0}zbin\\[{1}]-[{2}]-[{3}]-[]-[]\\{4}{5}", thispath,
                cfg, ptfm, pt, tgt, tgtext);


            // The deployment directory must already exist, because File.Copy does not create
            // folders.
            if (!Directory.Exists(exeTgtfilepath))
            {
                Console.WriteLine(exeTgtfilepath + "不存在。");
                return;
            }


            bool exists1 = File.Exists(tgtfilepath1);
            bool exists2 = File.Exists(tgtfilepath2);

            // When both builds exist, the one created later is copied; the first layout wins on equal times.
            if (exists1 && exists2)
            {
                DateTime createTime = File.GetCreationTime(tgtfilepath1);
                DateTime createTime2 = File.GetCreationTime(tgtfilepath2);
                if (createTime >= createTime2)
                {
                    thispath = tgtfilepath1;
                }
                else
                {
                    thispath = tgtfilepath2;
                }
            }
            else if (exists1 && !exists2)
            {
                thispath = tgtfilepath1;
            }
            else if (!exists1 && exists2)
            {
                thispath = tgtfilepath2;
            }
            else
            {
                Console.WriteLine("没有找到任何文件！");
                Console.WriteLine("path1:" + tgtfilepath1);
                Console.WriteLine("path2:" + tgtfilepath2);
                return;
            }


            if (!File.Exists(thispath))
            {
                Console.WriteLine(thispath + "不存在。");
                return;
            }

            // The copy keeps the name built from tgt and tgtext, and replaces any older file
            // already in the deployment folder.
            File.Copy(thispath,
                exeTgtfilepath + tgt + tgtext, true);//overwrite (parameter "true")
            Console.WriteLine("拷贝文件\n" + thispath + "\n到\n" + exeTgtfilepath + "\n成功。");
        }
    }
}
