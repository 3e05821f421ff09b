/*
 * Sends text messages built from templates stored as B2C_NOTEDEF rows, keeping a B2C_NOTELOG row
 * for each one. The send path finds the template by type, fills it with string.Format and checks
 * the parameter count. Depending on the template's TYPE, it then sends at once through a gateway
 * object or only records the message. The gateway class is created by reflection from
 * B2C_NOTEJKDEF key/value rows, whose remaining values are set onto matching properties. AutoSend
 * works through pending log rows and resends each through its gateway. On a failure it lowers CSCS
 * and moves the send time later along a fixed schedule.
 */
using System;
using System.Collections.Generic;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.DAL;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using BFnote;

namespace BrireTo.Order.BLL
{
    public class NoteBLL : BaseBLL
    {
        protected NoteDAL baseDal;
        public NoteBLL()
        {
            baseDal = new NoteDAL();
        }

        public void send(string phone, int type, params string[] data)
        {
            // Without a key, the duplicate check in _send is skipped.
            _send(phone, "", type, data);
        }

        public void send(string phone,string key, int type, params string[] data)
        {
            _send(phone, key, type, data);
        }

        private void _send(string phone, string key, int type, params string[] data)
        {
            // Every exception in the send path, whether from lookup, formatting, reflection or the
            // DAL, is caught and logged, so callers never see a failure.
            try
            {
                B2C_NOTEDEFInfo info = baseDal.GetObject<B2C_NOTEDEFInfo>(new B2C_NOTEDEFInfo(type.ToString()));
                if (info == null)
                {
                    BaseBLL._log.Error("短信类型:" + type + ",没有在数据库定义");
                    return;
                }
                _log.Info("开始发短信", phone, type, data);
                // string.Format runs before the count check, so a template with more placeholders
                // than data throws FormatException, which the catch below logs.
                B2C_NOTELOGInfo log = new B2C_NOTELOGInfo()
                {
                    PHONE = phone,
                    NR = string.Format(info.CONTENT, data),
                    CSCS = info.CSCS,
                    MBJLBH = info.JLBH,
                    STATUS = "0",
                    FSSJ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    KEYWORD = key
                };

                // The count is compared as text with CSSL; for example, two data values give "2",
                // and CSSL must equal that exactly.
                if (data.Length.ToString() != info.CSSL)
                {
                    BaseBLL._log.Error("短信类型:" + type + ",参数数量和数据库设置不一致");
                    return;
                }

                // TYPE "0" stops here: nothing is sent and no log row is written.
                if (info.TYPE == "0") return;

                //防止二次发送验证码
                if (!string.IsNullOrEmpty(key))
                {
                    // A log row with the same phone, keyword and template JLBH means this message
                    // was already recorded. A note with the current time is appended to that row's
                    // BZ, and nothing new is sent or inserted.
                    B2C_NOTELOGInfo oldinfo = baseDal.GetObject<B2C_NOTELOGInfo>(
                        new B2C_NOTELOGInfo()
                        {
                            PHONE = log.PHONE,
                            KEYWORD = log.KEYWORD,
                            MBJLBH = log.MBJLBH,
                        });
                    if (oldinfo != null)
                    {
                        oldinfo.BZ = oldinfo.BZ + "此短信已发送,此时" + log.FSSJ + "不再次发送\r\n";
                        baseDal.UpdateObject<B2C_NOTELOGInfo>(oldinfo);
                        return;
                    }
                }

                switch (info.TYPE)
                {
                    // TYPE "1" sends now. Success sets STATUS "1"; failure lowers CSCS by one and
                    // appends the gateway message to BZ. The log row is inserted in both cases.
                    case "1":
                        IBFnoteBase note = GetNote(info.JKJLBH);

                        string msg;
                        if (note.send(log.PHONE, log.NR, out msg))
                        {
                            log.STATUS = "1";
                        }
                        else
                        {
                            log.CSCS = (int.Parse(log.CSCS) - 1).ToString();
                            log.BZ = log.BZ + msg + "\r\n";
                        }
                        baseDal.Insert(log);
                        break;
                    // TYPE "2" only inserts the row with STATUS "0" and a note in BZ; no gateway
                    // is called.
                    case "2":
                        log.BZ = log.BZ + log.FSSJ + "延迟发送,已经记录短信队列\r\n";
                        baseDal.Insert(log);
                        break;
                    default:
                        BaseBLL._log.Error("短信类型:" + type + ",的TYPE无效");
                        break;
                }
            }
            catch (Exception exc)
            {
                BaseBLL._log.Error("发短信", exc);
            }
        }

        public bool AutoSend(ref string Rmsg)
        {
            // Each row is handled in its own try, so one failing row does not stop the others. The
            // method returns true whenever GetAutoSendMsg itself does not throw.
            DataTable dt = baseDal.GetAutoSendMsg();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string msg = "";
                    string logjlbh = dr["JLBH"].ToString();
                    string NR = dr["NR"].ToString();
                    string phone = dr["PHONE"].ToString();
                    string djlx = dr["JKJLBH"].ToString();
                    int YFSCS;
                    // A non-numeric YFSCS leaves 0, which selects the first retry step. An
                    // unparseable FSSJ falls back to the current time.
                    Int32.TryParse(dr["YFSCS"].ToString(), out YFSCS);
                    DateTime FSSJ;
                    if (!DateTime.TryParse(dr["FSSJ"].ToString(), out FSSJ))
                    {
                        FSSJ = DateTime.Now;
                    }

                    try
                    {
                        // The row is reloaded by JLBH so the update writes the stored BZ and CSCS; if
                        // no row comes back, the later field access throws and that row is logged
                        // and skipped.
                        B2C_NOTELOGInfo log = baseDal.GetObject<B2C_NOTELOGInfo>(new B2C_NOTELOGInfo(logjlbh));
                        IBFnoteBase note = GetNote(djlx);
                        if (note.send(phone, NR, out msg))
                        {
                            log.STATUS = "1";
                            log.BZ = log.BZ + DateTime.Now.ToLongTimeString() + "延迟发送已发送\r\n";
                        }
                        else
                        {
                            // Each failure lowers the remaining-attempts count CSCS by one; int.Parse
                            // throws on a blank or non-numeric CSCS, and that row is logged and
                            // skipped.
                            log.CSCS = (int.Parse(log.CSCS) - 1).ToString();
                            log.BZ = log.BZ + msg + "\r\n";
                            // The next send time is computed from the row's previous FSSJ, not
                            // from the current time.
                            log.FSSJ = GetFSSJ(FSSJ, YFSCS).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        baseDal.UpdateObject<B2C_NOTELOGInfo>(log);
                    }
                    catch (Exception exc)
                    {
                        BaseBLL._log.Error("延迟发短信:" + logjlbh, exc);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Static entry point that turns any exception from construction or AutoSend into false,
        /// with the exception message in rmsg.
        /// </summary>
        public static bool S_AutoNoteSend(ref string rmsg)
        {
            try
            {
                NoteBLL bll = new NoteBLL();
                return bll.AutoSend(ref rmsg);
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                return false;
            }
        }
        private DateTime GetFSSJ(DateTime fssj, int yfscs)
        {
            // YFSCS selects the delay added to fssj: 0 gives 5 s, 2 gives 1 min and 9 gives 12 h.
            // Values of 10 or more, and negative values, use the last step of 12 h.
            TimeSpan[] ts = new TimeSpan[]{
                new TimeSpan(0,0,5),
                new TimeSpan(0,0,30),
                new TimeSpan(0,1,0),
                new TimeSpan(0,3,0),
                new TimeSpan(0,10,0),

                new TimeSpan(0,20,0),
                new TimeSpan(0,30,0),
                new TimeSpan(1,0,0),
                new TimeSpan(3,0,0),
                new TimeSpan(12,0,0),
            };
            if (yfscs >= ts.Length || yfscs < 0)
            {
                return fssj + ts[ts.Length - 1];
            }
            else
            {
                return fssj + ts[yfscs];
            }
        }

        private IBFnoteBase GetNote(string jlbh)
        {
            // All rows for the gateway JLBH are loaded. The row named "class" holds the type name
            // and is removed from the list, so only the remaining rows are matched to properties.
            List<B2C_NOTEJKDEFInfo> l = baseDal.GetObjectList<B2C_NOTEJKDEFInfo>(new B2C_NOTEJKDEFInfo() { JLBH = jlbh });
            B2C_NOTEJKDEFInfo classinfo = l.Find(a => { return a.NAME == "class"; });
            if (classinfo == null)
            {
                throw new Exception("发送接口" + jlbh + "中没有类名");
            }
            l.Remove(classinfo);
            // The assembly is loaded by the name of IBFnoteBase's namespace, and the type is
            // looked up by the full name stored in VALUE.
            Assembly assembly = Assembly.Load(typeof(IBFnoteBase).Namespace);
            Type type = assembly.GetType(classinfo.VALUE);
            if (type == null)
            {
                throw new Exception("未找到发送类" + classinfo.VALUE);
            }
            // The type needs a public parameterless constructor. The as cast yields null for a
            // type that does not implement IBFnoteBase.
            IBFnoteBase note = type.GetConstructor(Type.EmptyTypes).Invoke(null) as IBFnoteBase;
            PropertyInfo[] propertys = type.GetProperties();
            foreach (PropertyInfo p in propertys)
            {
                // Each public property whose name matches a row receives that row's VALUE as a
                // string. Properties with no matching row keep their defaults.
                B2C_NOTEJKDEFInfo t = l.Find(a => { return a.NAME == p.Name; });
                if (t != null)
                {
                    p.SetValue(note, t.VALUE, null);
                }
            }
            return note;
        }

        public DataTable GetRecord(int pageIndex, int pageSize, string fsmbId, string phone, string fssjq, string fssjz, out int rownum)
        {
            return baseDal.GetRecord(pageIndex, pageSize, fsmbId, phone, fssjq, fssjz, out rownum);
        }
        public DataTable GetNOTEDEF()
        {
            return baseDal.GetNOTEDEF();
        }

        public bool resend(string jlbh, ref string msg)
        {
            // The stored NR is sent again as the single parameter of template type 0, with no key.
            // A true result means only that the log row was found, because _send reports no
            // outcome.
            B2C_NOTELOGInfo info = baseDal.GetObject<B2C_NOTELOGInfo>(new B2C_NOTELOGInfo(jlbh));
            if (info == null)
            {
                msg = "未找到短信记录";
                return false;
            }
            this.send(info.PHONE, 0, info.NR);
            return true;
        }
    }
}
