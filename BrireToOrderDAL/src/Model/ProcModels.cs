// Parameter classes of the stored procedures: one property per procedure parameter, by name.
using DataProvider;

namespace BrireTo.Order.EntifyModel
{
    /// <summary>B2CAUTOMAKEEXPRESS: gather checked orders into waybills (B2C_EXPRESS); V_MAXNUMBER orders a waybill, V_LIMITNUM waybills a run.</summary>
    public class Proc_B2CAUTOMAKEEXPRESSInfo
    {
        /// <summary>
        /// This is the only InputOutput parameter in these classes. It is sent to the procedure and
        /// may be written by it; every other property is Input only or Output only.
        /// </summary>
        [ParameterDirection("InputOutput"), OracleDbType("VARCHAR2")] public string V_KDJLBH { get; set; }
        /// <summary>
        /// The attribute types this as NUMBER, yet it is held as a string. The caller supplies
        /// numeric text, such as "50".
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_MAXNUMBER { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_LIMITNUM { get; set; }
        /// <summary>
        /// This procedure reports through a single V_MSG, not the V_YHMSG and V_ERRORMSG pair most
        /// other classes here declare.
        /// </summary>
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_MSG { get; set; }
    }

    /// <summary>B2CCALCPSJESJ: actual freight of a waybill by district, carrier and weight.</summary>
    public class Proc_B2CCALCPSJESJInfo
    {
        /// <summary>
        /// The district is VARCHAR2 while carrier and weight are NUMBER. All three still travel as
        /// strings.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("VARCHAR2")] public string V_DISTRICT { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_PSGS { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_SUMZL { get; set; }
        /// <summary>
        /// Three outputs come back: the amount, plus a user message and an error message.
        /// </summary>
        [ParameterDirection("Output"), OracleDbType("NUMBER")] public string V_PSJE { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CCALCCARTORDHDPSJE: freight of a member's cart/order; V_YPSJE is the freight before reductions.</summary>
    public class Proc_B2CCALCCARTORDHDPSJEInfo
    {
        /// <summary>
        /// V_QGDBH is the one VARCHAR2 number among these inputs; the member, source, delivery way
        /// and carrier are NUMBER.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("VARCHAR2")] public string V_QGDBH { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DDLY { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_HYID { get; set; }
        [ParameterDirection("Input"), OracleDbType("VARCHAR2")] public string V_DISTRICT { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_PSFS { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_PSGS { get; set; }
        [ParameterDirection("Output"), OracleDbType("NUMBER")] public string V_PSJE { get; set; }
        /// <summary>
        /// The reduction equals V_YPSJE minus V_PSJE. For example, 10 and 6 mean 4 was taken off
        /// the freight.
        /// </summary>
        [ParameterDirection("Output"), OracleDbType("NUMBER")] public string V_YPSJE { get; set; }
    }

    /// <summary>B2CCancleDHD: cancel an order.</summary>
    public class Proc_B2CCancleDHDInfo
    {
        /// <summary>
        /// Only the order number goes in; the result comes back through the two message outputs.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_JLBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CMakeDHDBASE / B2CMakeDHDCARD (name given by the caller): turn a temporary order into the order.</summary>
    public class Proc_B2CMAKEDHDBASEInfo
    {
        /// <summary>
        /// The same seven inputs and two outputs serve whichever procedure name the caller picks.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_HYID { get; set; }
        [ParameterDirection("Input"), OracleDbType("VARCHAR2")] public string V_DISTRICT { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_PSFS { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_PSGS { get; set; }
        /// <summary>
        /// The order numbers here (V_DHDBH) and the source (V_DDLY) are NUMBER inputs, passed as
        /// numeric text.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DHDBH { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DHFS { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DDLY { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CMAKEFZJL: bank split-account records.</summary>
    public class Proc_B2CMAKEFZJLInfo
    {
        /// <summary>
        /// The procedure takes no input, so nothing here chooses which records it builds; only a
        /// message comes back.
        /// </summary>
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
    }

    /// <summary>B2CMAKEMODELDATA: build the outbound data of an API step.</summary>
    public class Proc_B2CMAKEMODELDATAInfo
    {
        /// <summary>
        /// Both inputs are free text naming the API and its steps.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("VARCHAR2")] public string V_APINAME { get; set; }
        [ParameterDirection("Input"), OracleDbType("VARCHAR2")] public string V_STEPS { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CMAKETMPDHD: build a temporary order from the member's cart; V_JLBH is its number.</summary>
    public class Proc_B2CMAKETMPDHDInfo
    {
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_HYID { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DDLY { get; set; }
        /// <summary>
        /// Here V_JLBH is an output, the number of the new temporary order. In the other classes
        /// V_JLBH is an input.
        /// </summary>
        [ParameterDirection("Output"), OracleDbType("NUMBER")] public string V_JLBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CMAKEXSJL: make the sales record of a finished order.</summary>
    public class Proc_B2CMAKEXSJLInfo
    {
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DHDBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CMAKEYFFT: freight adjustment (no parameters).</summary>
    public class Proc_B2CMAKEYFFTInfo
    {
    }

    /// <summary>B2CProcCXDBASE: apply the promotions to the member's cart.</summary>
    public class Proc_B2CPROCCXDBASEInfo
    {
        /// <summary>
        /// These take the same member and order-source pair as B2CMAKETMPDHD, but return only
        /// messages.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_HYID { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DDLY { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CProcCXD_TH: reverse the promotions of a return order.</summary>
    public class Proc_B2CPROCCXD_THInfo
    {
        /// <summary>
        /// V_JLBH here names the return order whose promotions are reversed.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_JLBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CPROCDHDFH: ship an order.</summary>
    public class Proc_B2CPROCDHDFHInfo
    {
        /// <summary>
        /// Shipping, like picking below, takes one order number and returns the usual message pair.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_JLBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CPROCDHDPH: pick an order.</summary>
    public class Proc_B2CPROCDHDPHInfo
    {
        /// <summary>
        /// Only the parameter list is the same as the shipping class; the procedure differs.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_JLBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CPROCTGCANCEL: group-buy order refund (no parameters).</summary>
    public class Proc_B2CPROCTGCANCELInfo
    {
    }

    /// <summary>B2CProcTHDHD: compute a return order.</summary>
    public class Proc_B2CPROCTHDHDInfo
    {
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_JLBH { get; set; }
        /// <summary>
        /// V_QMQJE is a second NUMBER input beside the order number, passed as numeric text.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_QMQJE { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CSplitDHD: split an order; V_JLBHSTR lists the new order numbers.</summary>
    public class Proc_B2CSPLITDHDInfo
    {
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_JLBH { get; set; }
        /// <summary>
        /// Several new order numbers come back in one VARCHAR2 string. This class does not set how
        /// they are separated.
        /// </summary>
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_JLBHSTR { get; set; }
        /// <summary>
        /// This procedure has only a user message; there is no V_ERRORMSG output.
        /// </summary>
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
    }

    /// <summary>B2CSPLITSPSKFS: spread the order's payments over its lines.</summary>
    public class Proc_B2CSPLITSPSKFSInfo
    {
        /// <summary>
        /// The order number input is called V_DHDBH here, not V_JLBH.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_DHDBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CUpdateThdItemZkje: recompute the discounts of return-order lines.</summary>
    public class Proc_B2CUPDATETHDITEMZKJEInfo
    {
        /// <summary>
        /// The input is the return order number, called V_THDBH.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string V_THDBH { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_YHMSG { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string V_ERRORMSG { get; set; }
    }

    /// <summary>B2CMAKETGQYZJL: record a group-buy code redemption.</summary>
    public class B2CMAKETGQXSJL
    {
        /// <summary>
        /// These parameter names keep their mixed case (v_ID, v_WLDWInx, v_YHMsg, v_ErrorMsg),
        /// while every other class here uses upper case.
        /// </summary>
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string v_ID { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string v_WLDWInx { get; set; }
        [ParameterDirection("Input"), OracleDbType("NUMBER")] public string v_CZY { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string v_YHMsg { get; set; }
        [ParameterDirection("Output"), OracleDbType("VARCHAR2")] public string v_ErrorMsg { get; set; }
    }
}
