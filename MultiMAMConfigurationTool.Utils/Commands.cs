/*
 * String constants shared by the messages exchanged with the server: command names in request and
 * response pairs, and short XML element names that carry the fields of a message. ManagingDirector
 * reads a field with a path of the form St/<tag>, so every field sits under the element named by
 * TagStart, and it routes each reply by its TagOwner text. Both sides must spell these exactly the
 * same way, because XPath matches element names exactly and case-sensitively.
 */
namespace MultiMAMConfigurationTool.Utils
{
    public static class Commands
    {
        /// <summary>
        /// Each request name pairs with a response name built from the same stem, for example
        /// MLOGIN_REQ and MLOGIN_RESP.
        /// </summary>
        public static readonly string CommandCheckMasterLoginRequest = "MLOGIN_REQ";
        public static readonly string CommandCheckMasterLoginResponse = "MLOGIN_RESP";
        public static readonly string CommandGetMasterDataRequest = "GET_MDATA_REQ";
        public static readonly string CommandGetMasterDataResponse = "GET_MDATA_RESP";
        public static readonly string CommandGetAllocationRequest = "GET_ALLOC_REQ";
        public static readonly string CommandGetAllocationResponse = "GET_ALLOC_RESP";
        public static readonly string CommandUpdateAllocationRequest = "UPD_ALLOC_REQ";
        public static readonly string CommandUpdateAllocationResponse = "UPD_ALLOC_RESP";
        public static readonly string CommandGetMasterOrdersRequest = "GET_MORDERS_REQ";
        /// <summary>
        /// Unlike the static readonly fields around it, this one is const, so it can be used as a
        /// case label in a switch statement.
        /// </summary>
        public const string CommandGetMasterOrdersResponse = "GET_MORDERS_RESP";
        public static readonly string CommandGetSubOrdersRequest = "GET_SORDERS_REQ";
        public static readonly string CommandGetSubOrdersResponse = "GET_SORDERS_RESP";

        public static readonly string CommandGetNextBlock = "GET_NXT_BLK";
        public static readonly string CommandUnknown = "COMMAND_UNKNOWN";

        public static readonly string TagActiveClients = "AcC";
        public static readonly string TagAllocation = "All";
        public static readonly string TagAllocationCount = "ACnt";
        public static readonly string TagAllocationRule = "ARul";
        public static readonly string TagAllocations = "Alls";
        public static readonly string TagBlock = "BLK";
        public static readonly string TagClientGroup = "CGrp";
        public static readonly string TagCommand = "Cmd";
        public static readonly string TagComment = "Cmt";
        public static readonly string TagCommission = "Comm";
        public static readonly string TagDepositCurrency = "DepC";
        public static readonly string TagDescription = "Desc";
        public static readonly string TagInactiveClients = "InC";
        public static readonly string TagLogin = "MLog";
        public static readonly string TagMasterOrderNumber = "MONum";
        public static readonly string TagMasterBalance = "MBal";
        public static readonly string TagMasterOrder = "MO";
        public static readonly string TagMasterOrderCount = "MOCnt";
        public static readonly string TagMasterOrders = "MOs";
        public static readonly string TagOpenPrice = "OPr";
        public static readonly string TagOpenTime = "OTme";
        /// <summary>
        /// The text of this element, prefixed with "MultiMAMConfigurationTool.", becomes the
        /// dictionary key of the manager that gets the reply. For example, Own containing
        /// LogonDataManager is routed to MultiMAMConfigurationTool.LogonDataManager.
        /// </summary>
        public static readonly string TagOwner = "Own";
        public static readonly string TagPassword = "Pwd";
        public static readonly string TagProfit = "PnL";
        public static readonly string TagResult = "Res";
        /// <summary>
        /// GetTag searches the path St/&lt;tag&gt; from the document root, so a field is found only
        /// if it is a direct child of a root element with this name.
        /// </summary>
        public static readonly string TagStart = "St";
        public static readonly string TagStopLoss = "SL";
        public static readonly string TagSubBalance = "SBal";
        public static readonly string TagSubBalanceMultiplier = "BM";
        public static readonly string TagSubEquity = "Eq";
        public static readonly string TagSubExcluded = "Ex";
        public static readonly string TagSubFreeMargin = "FM";
        public static readonly string TagSubLeverage = "Lvg";
        public static readonly string TagSubLogin = "SLog";
        public static readonly string TagSubLotFactor = "LF";
        public static readonly string TagSubMargin = "M";
        public static readonly string TagSubName = "SN";
        public static readonly string TagSubOrder = "SO";
        public static readonly string TagSubOrderCount = "SOCnt";
        public static readonly string TagSubOrderNumber = "SONum";
        public static readonly string TagSubOrders = "SOs";
        public static readonly string TagSubgroup = "Grp";
        public static readonly string TagSwap = "Swp";
        public static readonly string TagSymbol = "Sym";
        public static readonly string TagTakeProfit = "TP";
        public static readonly string TagTotalBlocks = "TOTBLK";
        public static readonly string TagType = "Typ";
        /// <summary>
        /// SocketDataReceived passes this as GetTag's default when it reads the owner. An owner
        /// whose text is exactly Unknown is therefore handled like a missing owner, and the reply
        /// is dropped.
        /// </summary>
        public static readonly string TagUnknown = "Unknown";
        public static readonly string TagUserName = "UN";
        public static readonly string TagVersion = "Ver";
        public static readonly string TagVolume = "Vol";
        public static readonly string UniqueId = "UID";
        public static readonly string ShowFullExc = "sfe";
    }
}
