-- Rows a fresh installation needs: configuration read by fixed key, code lists, one store with its
-- departments, the operator to sign in as (login admin, password admin, PERSON_ID 1), carriers,
-- payment methods and the back-office menu. Every address points at this machine.

-- B2C_BFCONFIG (LIBID = group of the key; 8 = CRM link, 9 = ERP link). CRM and ERP are off (903, 904,
-- 906 other than '1'); 815 is read with Enum.Parse, where '0' names the first interface type.
INSERT INTO B2C_BFCONFIG (JLBH, CUR_VAL, LIBID) VALUES
  (99, '2099-12-31', 0), (109, 'http://127.0.0.1', 1), (301, '127.0.0.1', 3), (302, 'images', 3),
  (404, '400-000-0000', 4),
  (801, '127.0.0.1', 8), (802, '8001', 8), (803, '1', 8), (804, '001', 8), (805, '01', 8), (806, '1', 8),
  (807, '1', 8), (808, '1', 8), (809, 'b2c', 8), (810, 'b2c', 8), (811, '1', 8), (812, '1', 8),
  (814, 'http://127.0.0.1:8001/crm', 8), (815, '0', 8),
  (840, '[{"PayType":"108"}]', 8),
  (903, '0', 9), (904, '0', 9), (906, '0', 9), (907, 'http://127.0.0.1:8002/erp', 9),
  (1501, '10', 15), (1502, '10', 15), (1602, '3', 16), (1604, '7', 16), (3004, '24', 30),
  (5001, '0000', 50), (5002, 'b2c', 50), (5003, 'b2c', 50), (5004, '0000', 50), (5005, '跨境电商', 50),
  (5006, '1', 50), (5007, '1', 50), (5009, '1', 50), (5010, 'b2c', 50), (5011, 'b2c', 50), (5012, '1', 50),
  (5013, '1', 50), (5014, '1', 50), (5015, '0000', 50), (5016, '跨境电商', 50), (5017, '1', 50),
  (5018, 'b2c', 50);

-- BFCONFIG 101: department code levels (the first digit is dropped: five levels of two digits).
INSERT INTO BFCONFIG (JLBH, CUR_VAL) VALUES (101, '522222');

-- Code lists (TYPE: 53 points source, 100 order status, 101 payment state, 102 delivery mode,
-- 103 order method, 104 order type, 105 payment kind, 109 order source, 131 member-side status,
-- 134 group-buy code status).
INSERT INTO B2C_DEFINE (TYPE, ID, MC, XSBJ) VALUES
  (53, 0, '注册送积分', 1), (53, 1, '绑定送积分', 1),
  (100, 0, '未审核', 1), (100, 1, '已审核', 1), (100, 2, '已配货', 1), (100, 3, '已发货', 1),
  (100, 4, '已确认收货', 1), (100, 5, '已终止', 1), (100, 6, '待处理', 1), (100, 8, '已验证', 1),
  (100, 9, '已确认退款', 1), (100, 10, '不同意退货', 1), (100, 11, '已取消', 1), (100, 12, '已拆分', 1),
  (100, 18, '已出库', 1),
  (101, 0, '未付款', 1), (101, 1, '已付款', 1), (101, 2, '退款中', 1), (101, 3, '已退款', 1),
  (102, 0, '送货上门', 1), (102, 1, '商场自取', 1), (102, 2, '楼内送货', 1), (102, 3, '到柜自提', 1),
  (103, 0, '网站', 1), (103, 1, '手机', 1), (103, 2, '微信', 1), (103, 3, '电话', 1), (103, 7, 'POS', 1),
  (104, 0, '普通订单', 1), (104, 1, '退货单', 1), (104, 6, '货到付款退单', 1),
  (105, 0, '货到付款', 1), (105, 1, '在线支付', 1),
  (109, 0, 'WEB订单', 1), (109, 7, '积分订单', 1), (109, 13, '微信订单', 1), (109, 14, '手机订单', 1),
  (131, 0, '待付款', 1), (131, 1, '待发货', 1), (131, 2, '待收货', 1), (131, 3, '已完成', 1),
  (131, 7, '已删除', 0),
  (134, 0, '未使用', 1), (134, 1, '已使用', 1), (134, 2, '已过期', 1), (134, 4, '已退款', 1);

-- One merchant, one store, its departments (store and BM.FDBH share the number 1 both as MDID and ERPMDID).
INSERT INTO B2C_SHDY (SHDM, SHMC) VALUES ('01', '百货'), ('02', '超市');
INSERT INTO B2C_MDDY (MDID, ERPMDID, MDDM, SKTNO, SHDM, MDMC, CRMMDID, ADDRESS, XSBJ, PHONE, SKY, CRMSHDM,
  ERPAPIINFO) VALUES
  (1, '1', '1', '001', '01', '中心店', '1', '中心路1号', 1, '010-00000000', '1', '01', 'http://127.0.0.1:8002/erp');
INSERT INTO BM (DEPTID, LOCATION, BMDM, ERPBMDM, DEPT_NAME, FDBH, MJBZ) VALUES
  (1, '中心店', '01', '01', '中心店', '1', 0), (2, '中心店一楼', '0101', '0101', '食品部', '1', 1),
  (3, '中心店二楼', '0102', '0102', '服饰部', '1', 1);
INSERT INTO SPSB (SBID, NAME) VALUES (1, '自有品牌');
INSERT INTO CHANNEL (CODE, NAME) VALUES ('100002', '自营商城'), ('200006', '外部平台');

-- The operator: RYID equals the PERSON_ID the pages sign in with; rights on every department and brand.
INSERT INTO RYXX (PERSON_ID, WORK_TYPE, RYDM, DEPTID, PERSON_NAME) VALUES (1, 0, 'admin', 1, '系统管理员');
INSERT INTO B2C_CZY (RYID, NAME, LOGNAME, TYPE, PERSON_ID, PASSWORD)
  VALUES (1, '系统管理员', 'admin', 0, 1, pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('admin', 1));
INSERT INTO B2C_CZYBM (RYID, DEPTID) VALUES (1, 1);
INSERT INTO B2C_CZYBMQX (RYID, DEPTID, PERSON_ID) VALUES (1, 1, 1);
INSERT INTO B2C_CZYSBQX (RYID, SBID) VALUES (1, 1);
-- Rights on the settlement statement steps (4201002 delete, 4201003 confirm/revoke, 4201004 approve).
INSERT INTO XTCZY_QX (PERSON_ID, MSG_ID) VALUES (1, 4201002), (1, 4201003), (1, 4201004);

-- Carriers, pickup point, payment methods (TYPE = the order's payment kind; 106 and 107 are named in code).
INSERT INTO B2C_CARRY (CARRYID, CARRYMC) VALUES (1, '顺丰速运'), (2, '中通快递');
INSERT INTO B2C_CARRYCOMPANY (ID, CARRYID, KDJKDM, MC, YXBJ) VALUES (1, 1, 'SF', '顺丰速运', 1), (2, 2, 'ZTO', '中通快递', 1);
-- Carrier companies booked online at the picking review (ids named in the dispatch code).
INSERT INTO B2C_CARRYCOMPANY (ID, CARRYID, KDJKDM, MC, YXBJ) VALUES
  (11073, 1, 'KD11073', '接口下单快递11073', 1), (200006, 2, 'KD200006', '接口下单快递200006', 1),
  (506, 2, 'KD506', '接口下单快递506', 1);
-- SMS to pickup customers at the picking review: templates 2 and 3 (order, last pickup day, pickup code,
-- address; TYPE 1 = sent at once through interface 1, the outbox file writer of the BFnote stand-in);
-- template 0, the stored text sent again (NoteBLL.resend); template 1 when the scheduler approves a pickup
-- order (order, pickup code, location).
INSERT INTO B2C_NOTEDEF (JLBH, NAME, CSCS, JKJLBH, CONTENT, CSSL, TYPE) VALUES
  (0, '重发', 3, 1, '{0}', 1, 1),
  (1, '自提订单审核通过', 3, 1, '您的订单{0}已审核通过，请凭验证码{1}到{2}取货', 3, 1),
  (2, '自提订单配货完成', 3, 1, '您的订单{0}已配货完成，请于{1}前凭取货码{2}到{3}取货', 4, 1),
  (3, '自提订单到店', 3, 1, '您的订单{0}已到店，请于{1}前凭取货码{2}到{3}取货', 4, 1);
INSERT INTO B2C_NOTEJKDEF (JLBH, NAME, VALUE) VALUES (1, 'class', 'BFnote.OutboxNote'), (1, 'OutboxDir', 'log/sms');
INSERT INTO B2C_ZTDDDEF (ID, MC, ADDRESS, PHONE, DQDM, STATUS, SHDM) VALUES
  (1, '中心店服务台', '中心路1号', '010-00000000', '110101', 1, '01');
INSERT INTO B2C_FKFS (ID, ZFTYPE, NAME, ISSHOW, TYPE, INX, SXFBL, ISYHQ, JYQBJ) VALUES
  (1, 0, '现金', 1, 0, 1, 0, 0, 0), (101, 1, '在线支付', 1, 1, 2, 0, 0, 0), (106, 1, '微花', 1, 1, 3, 0, 0, 0),
  (107, 1, '积分', 1, 1, 4, 0, 0, 0), (108, 1, '储值卡', 1, 1, 5, 0, 0, 0);
-- WeChat Pay, the payment method the refund confirmation sends back through the gateway (id 57 in code).
INSERT INTO B2C_FKFS (ID, ZFTYPE, NAME, ISSHOW, TYPE, INX, SXFBL, ISYHQ, JYQBJ) VALUES (57, 1, '微信支付', 1, 1, 6, 0, 0, 0);
INSERT INTO B2C_REPORT (DJLX, DJMC, YXBJ, DJTYPE, RPT_NAME, DYCS) VALUES
  (1, '订单配货单', 1, 1, 'PHD', 1), (2, '快递单', 1, 1, 'KDD', 1);

-- Counters already used by the rows above. Payment methods take ids from two counters (B2C_FKFS when
-- defined with their ERP mapping, B2C_HYJFCXD when saved whole): they start apart so the ids do not meet.
INSERT INTO BHZT (TBLNAME, JLBH) VALUES ('B2C_CZY', 1), ('B2C_FKFS', 1000), ('B2C_HYJFCXD', 5000);

-- Back-office menu: groups '01'..'04', pages under them (POS is the tree code); the operator has all.
INSERT INTO B2C_MENU (MENUID, NAME, URL, POS, XSBJ, TYPE) VALUES
  (1, '订单管理', NULL, '01', 1, 0),
  (4200503, '电话订单录入', 'Page_Base/OrderInput/orderinput.aspx', '0101', 1, 1),
  (4200519, '订单查询', 'Page_Base/OrderList/OrderList.aspx?op=chaxun', '0102', 1, 1),
  (4200508, '订单审核', 'Page_Base/OrderCheck/OrderCheck.aspx', '0103', 1, 1),
  (4200509, '订单配货', 'Page_Base/OrderKdph/OrderKdph.aspx', '0104', 1, 1),
  (4200523, '订单打印', 'Page_Base/OrderPrint/PrintModel.aspx', '0105', 1, 1),
  (4200537, '订单修改快递信息', 'Page_Base/OrderKdChange/OrderKdChange.aspx', '0106', 1, 1),
  (4200549, '自提点取货验证', 'Page_Base/OrderKDPH_Pad/OrderKDPH_Pad.aspx', '0107', 1, 1),
  (4200538, '订单发票处理', 'Page_Base/OrderFP/OrderFP.aspx', '0108', 1, 1),
  (4200524, '订单运费查询', 'Page_Base/CheckCost/CheckCost.aspx', '0109', 1, 1),
  (4200601, '运费导入', 'Page_Base/OrderYFDR/OrderYFDR.aspx', '0110', 1, 1),
  (4200602, 'POS订单录入', 'Page_Base/OrderInput/PosOrderInput.aspx', '0111', 1, 1),
  (2, '退货管理', NULL, '02', 1, 0),
  (4200514, '退货申请', 'Page_Base/OrderList/OrderList.aspx?op=yishouhuo', '0201', 1, 1),
  (4200516, '退货单审核', 'Page_Base/OrderRefundList/OrderRefundList.aspx?op=shenhe', '0202', 1, 1),
  (4200520, '退货单查询', 'Page_Base/OrderRefundList/OrderRefundList.aspx?op=chaxun', '0203', 1, 1),
  (3, '财务管理', NULL, '03', 1, 0),
  (4200603, '财务订单审核', 'Page_CW/OrderCheck/OrderCheck.aspx', '0301', 1, 1),
  (4200604, '结算单', 'Page_CW/OrderJSD/OrderJSD.aspx', '0302', 1, 1),
  (4200605, '供应商结算', 'Page_CW/OrderJSDXNT/OrderJSDXNT.aspx', '0303', 1, 1),
  (4, '基础设置', NULL, '04', 1, 0),
  (4200049, '付款方式定义', 'Page_Base/FKFS/Srch_B2C_FKFS.aspx', '0401', 1, 1),
  (4200044, '促销运费规则定义', 'Page_Base/CarryGZD/DefineCarryGZD.aspx', '0402', 1, 1),
  (4200045, '促销运费规则查询', 'Page_Base/CarryGZD/CarryGZDList.aspx', '0403', 1, 1),
  (4200563, '验证人员及权限', 'Page_Base/DefineUser/DefineDYYH.aspx', '0404', 1, 1),
  (4200606, '跨境快递定义', 'Page_Base/DefineKJGCARRY/DefineKJGCARRY.aspx', '0405', 1, 1),
  (4200607, '云打印', 'Page_Base/CloudPrint/CloudPrint.aspx', '0406', 1, 1);
INSERT INTO B2C_CZYMENU (RYID, MENUID) SELECT 1, MENUID FROM B2C_MENU;
