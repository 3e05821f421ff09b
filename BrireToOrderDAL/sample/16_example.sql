-- Data for trying the example program (ids 800000-849999): a supplier with two sites, three
-- products of store 1 and a group-buy voucher product, a member, orders for the scheduler jobs and the till.
INSERT INTO B2C_WLDW (CODE, NAME) VALUES ('800001', '样例团购商户');
INSERT INTO B2C_WLDWSITE (CODE, INX, NAME, ADDRESS, PHONE) VALUES
  ('800001', 1, '样例团购一店', '中心路11号', '010-80000001'), ('800001', 2, '样例团购二店', '中心路12号', '010-80000002');
INSERT INTO SPXX (SP_ID, ERPSP_ID, SHDM, ERPSPCODE, ZCSP, UNIT, NAME, WLDW) VALUES
  (800001, '800001', '01', 'E800001', 1, '个', '样例苹果', '800001'), (800002, '800002', '01', 'E800002', 1, '袋', '样例大米', '800001'),
  (800003, '800003', '01', 'E800003', 1, '瓶', '样例酱油', '800001'), (800004, '800004', '01', 'E800004', 3, '张', '样例双人套餐券', '800001');
INSERT INTO SPXSM (XSMSP_ID, ERPXSMSP_ID, NAME, SBID, SPCODE, HSMSP_ID, STATUS, THBJ, KSMSP_ID) VALUES
  (800001, '800001', '样例苹果', 1, 'E800001', 800001, 0, 1, 800001), (800002, '800002', '样例大米', 1, 'E800002', 800002, 0, 1, 800002),
  (800003, '800003', '样例酱油', 1, 'E800003', 800003, 0, 1, 800003), (800004, '800004', '样例双人套餐券', 1, 'E800004', 800004, 0, 0, 800004);
INSERT INTO SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL, SXBJ) VALUES
  (800001, '1', 800001, 2, 5, 100, 1), (800002, '1', 800002, 2, 40, 100, 1), (800003, '1', 800003, 2, 12.5, 100, 1),
  (800004, '1', 800004, 2, 88, 100, 1);
INSERT INTO B2C_SPXSM (XSMSP_ID, FDBH, ZCSP, XSMSPCODE, SHDM, DEPTID, SBID, THBJ, NAME, WLDW, LSDJ) VALUES
  (800001, '1', 1, 'E800001', '01', 2, 1, 1, '样例苹果', '800001', 5), (800002, '1', 1, 'E800002', '01', 2, 1, 1, '样例大米', '800001', 40),
  (800003, '1', 1, 'E800003', '01', 2, 1, 1, '样例酱油', '800001', 12.5),
  (800004, '1', 3, 'E800004', '01', 2, 1, 0, '样例双人套餐券', '800001', 88);
INSERT INTO B2C_HYXX (ID, MPHONE, WOOL_NAME, NAME, STATUS, OPENID) VALUES (800001, '13980080001', '样例会员乙', '样例会员乙', 1, 'o-800001');

-- 800101, 800102 unpaid online orders placed two days ago (800101 with a pending bank payment request);
-- 800103 the same but paid; 800104, 800105 shipped 30 days ago (auto receipt); 800106 to pay at the till
-- (found by receipt no. 800106 or phone 13980080006).
INSERT INTO B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRMPHONE, STATUS, DHRQ, FKQK, FKFS, DDLX, DHFS, PSFS,
  FDBH, DHSL, XSJE, PSJE) VALUES
  (800101, 0, 800001, '样例乙', '中心路2号', '13980080001', 0, sysdate - INTERVAL 2 DAY, 0, 1, 0, 0, 0, '1', 3, 50, 0),
  (800102, 0, 800001, '样例乙', '中心路2号', '13980080001', 0, sysdate - INTERVAL 2 DAY, 0, 1, 0, 0, 0, '1', 1, 12.5, 0),
  (800103, 0, 800001, '样例乙', '中心路2号', '13980080001', 1, sysdate - INTERVAL 2 DAY, 1, 1, 0, 0, 0, '1', 1, 40, 0),
  (800104, 0, 800001, '样例乙', '中心路2号', '13980080001', 3, sysdate - INTERVAL 30 DAY, 1, 1, 0, 0, 0, '1', 2, 45, 0),
  (800105, 0, 800001, '样例乙', '中心路2号', '13980080001', 3, sysdate - INTERVAL 30 DAY, 1, 1, 0, 0, 0, '1', 1, 40, 0),
  (800106, 0, 800001, '样例乙', '中心路2号', '13980080006', 0, sysdate, 0, 4, 0, 0, 3, '1', 3, 52.5, 0);
INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, ERPBMDM, SPSL, THSL, LSDJ, CJJ, ZKJE, XSJE) VALUES
  (800101, 1, 0, 800001, '样例苹果', '01', '1', 2, '0101', 2, 0, 5, 5, 0, 10), (800101, 2, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40),
  (800102, 1, 0, 800003, '样例酱油', '01', '1', 2, '0101', 1, 0, 12.5, 12.5, 0, 12.5),
  (800103, 1, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40),
  (800104, 1, 0, 800001, '样例苹果', '01', '1', 2, '0101', 1, 0, 5, 5, 0, 5), (800104, 2, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40),
  (800105, 1, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40),
  (800106, 1, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40), (800106, 2, 0, 800003, '样例酱油', '01', '1', 2, '0101', 1, 0, 12.5, 12.5, 0, 12.5);
INSERT INTO B2C_DHDFKFS (JLBH, FKFS, FKJE, FKRQ, FKFSNAME) VALUES
  (800103, 101, 40, sysdate, '在线支付'), (800104, 101, 45, sysdate, '在线支付'), (800105, 101, 40, sysdate, '在线支付');
INSERT INTO B2C_DHDFKFS_BANK (DHDBH, BANKID, ZFDBH, ORDERTIME, STATUS, JE) VALUES (800101, 101, 'P800101', sysdate - INTERVAL 2 DAY, 0, 50);
INSERT INTO B2C_DHDZT (JLBH, STEP, STATUS, FLAG, CZRQ, CZRMC, CZR) VALUES
  (800104, 3, 3, 1, sysdate - INTERVAL 30 DAY, '系统管理员', 1), (800105, 3, 3, 1, sysdate - INTERVAL 30 DAY, '系统管理员', 1),
  (800106, 0, 0, 1, sysdate, '系统管理员', 1);

-- Queue entries for the scheduler: CRM and ERP submits of 800103; the payment handling of 800107 (paid at the
-- bank) and, by mistake, of the unpaid 800102; pickup notices of 800108 (member with a WeChat openid) and
-- 800109 (a member without one).
INSERT INTO B2C_HYXX (ID, MPHONE, WOOL_NAME, NAME, STATUS) VALUES (800002, '13980080002', '样例会员丙', '样例会员丙', 1);
INSERT INTO B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRMPHONE, STATUS, DHRQ, FKQK, FKFS, FKRQ, DDLX, DHFS, PSFS,
  FDBH, DHSL, XSJE, PSJE) VALUES
  (800107, 0, 800001, '样例乙', '中心路2号', '13980080001', 0, sysdate, 1, 1, sysdate, 0, 0, 0, '1', 2, 45, 0),
  (800108, 0, 800001, '样例乙', '中心路2号', '13980080001', 2, sysdate, 1, 1, sysdate, 0, 0, 3, '1', 1, 40, 0),
  (800109, 0, 800002, '样例丙', '中心路3号', '13980080002', 2, sysdate, 1, 1, sysdate, 0, 0, 3, '1', 1, 12.5, 0);
INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, ERPBMDM, SPSL, THSL, LSDJ, CJJ, ZKJE, XSJE) VALUES
  (800107, 1, 0, 800001, '样例苹果', '01', '1', 2, '0101', 1, 0, 5, 5, 0, 5), (800107, 2, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40),
  (800108, 1, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40),
  (800109, 1, 0, 800003, '样例酱油', '01', '1', 2, '0101', 1, 0, 12.5, 12.5, 0, 12.5);
INSERT INTO B2C_DHDFKFS (JLBH, FKFS, FKJE, FKRQ, FKFSNAME) VALUES
  (800107, 101, 45, sysdate, '在线支付'), (800108, 101, 40, sysdate, '在线支付'), (800109, 101, 12.5, sysdate, '在线支付');
INSERT INTO B2C_DHDZT (JLBH, STEP, STATUS, FLAG, CZRQ, CZRMC, CZR) VALUES
  (800108, 4, 2, 1, sysdate, '系统管理员', 1), (800109, 4, 2, 1, sysdate, '系统管理员', 1);
INSERT INTO B2C_MSMQLOG (JLBH, STATUS, TYPE, DJSJ, VALUE, BZ) VALUES
  (800001, 0, 'MSMQCRMORDERSUBMIT', sysdate - INTERVAL 5 MINUTE, '{"userId":"800001","jlbh":"800103","IsPaymentOnLine":true}', 'crm下单超时'),
  (800002, 0, 'MSMQERPORDERSUBMIT', sysdate - INTERVAL 5 MINUTE, '"800103"', 'erp下单超时'),
  (800003, 0, 'MSMQORDERPAYMENT', sysdate - INTERVAL 4 MINUTE, '{"DHDBH":"800107","BANKID":"101","ZFDBH":"P800107"}', '付款处理失败'),
  (800004, 0, 'MSMQORDERPAYMENT', sysdate - INTERVAL 3 MINUTE, '{"DHDBH":"800102","BANKID":"101","ZFDBH":"P800102"}', '付款处理失败'),
  (800005, 0, 'B2C_ZTQHINFO', sysdate - INTERVAL 2 MINUTE, '"800108"', '自提到店'),
  (800006, 0, 'B2C_ZTQHINFO', sysdate - INTERVAL 1 MINUTE, '"800109"', '自提到店');

-- 800110 a cross-border order declared at customs (manifest MFT800110), waiting for the customs status.
INSERT INTO HWGCKDEF (HWGCKDM, JKMC, HWGGQDM) VALUES ('NB80', 'NINGBOGUOJIWULIU', '3105');
INSERT INTO B2C_DHD (JLBH, DDLY, HWGCKDM, DHR, SHRMC, SHRADDRESS, SHRMPHONE, STATUS, DHRQ, FKQK, FKFS, FKRQ, DDLX, DHFS, PSFS,
  FDBH, DHSL, XSJE, PSJE, HWGSJ, SFZHM) VALUES
  (800110, 5, 'NB80', 800001, '样例乙', '中心路2号', '13980080001', 1, sysdate, 1, 1, sysdate, 0, 0, 0, '1', 1, 40, 0, 0, '110101199001010011');
INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, ERPBMDM, SPSL, THSL, LSDJ, CJJ, ZKJE, XSJE) VALUES
  (800110, 1, 0, 800002, '样例大米', '01', '1', 2, '0101', 1, 0, 40, 40, 0, 40);
INSERT INTO B2C_DHDKJZTITEM (JLBH, INX, SBDH, ALI_ZFDBH, ALI_LSH, STATUS, MS) VALUES (800110, 0, 'MFT800110', 'A800110', 'L800110', 0, '提交成功未申报');

-- SMS: the sender 800001 writes to the outbox folder; template 12 (group-buy codes, queued) and 800001
-- (pickup notice, queued); two queued messages, the second one to a mistyped phone number.
INSERT INTO B2C_NOTEJKDEF (JLBH, NAME, VALUE) VALUES (800001, 'class', 'BFnote.OutboxNote'), (800001, 'OutboxDir', 'outbox');
INSERT INTO B2C_NOTEDEF (JLBH, NAME, CSCS, JKJLBH, CONTENT, CSSL, TYPE) VALUES
  (12, '团购券发放', 3, 800001, '{0}您好，订单{1}的团购券：{2}，有效期{3}，请到{4}（{5}）消费。{6}', 7, 2),
  (800001, '到店自提通知', 3, 800001, '您的订单{0}已到{1}，请凭验证码{2}取货', 3, 2);
INSERT INTO B2C_NOTELOG (JLBH, PHONE, FSSJ, STATUS, BZ, MBJLBH, NR, CSCS, KEYWORD) VALUES
  (800001, '13980080001', sysdate - INTERVAL 1 MINUTE, 0, '', 800001, '您的订单800108已到中心店，请凭验证码8108取货', 3, '800108'),
  (800002, '1398008000', sysdate - INTERVAL 1 MINUTE, 0, '', 800001, '您的订单800109已到中心店，请凭验证码8109取货', 3, '800109');

-- Promotions: 800001 the group-buy of the voucher product 800004 (30 instead of 88, redeemable at both
-- sites of supplier 800001 for 30 days); 800002 apples at 4 instead of 5.
INSERT INTO B2C_CXD (JLBH, TITLE, TOPIC, WXYDBJ, CXFS, STATUS, KSRQ, JSRQ, FDBH, EACHNUM, TOTALNUM) VALUES
  (800001, '双人套餐团购', '双人套餐', 1, 16, 2, sysdate - INTERVAL 1 DAY, sysdate + INTERVAL 30 DAY, NULL, 5, 100),
  (800002, '苹果特价', '苹果特价', 0, 1, 2, sysdate - INTERVAL 1 DAY, sysdate + INTERVAL 30 DAY, NULL, 0, 0);
INSERT INTO B2C_CXDSP (JLBH, XSMSP_ID, NEWLSDJ, XSSL, LIMIT_NUM) VALUES
  (800001, 800004, 30, 0, 0), (800002, 800001, 4, 0, 0);
INSERT INTO B2C_CXDFD (JLBH, XSMSP_ID, WLDWINX) VALUES (800001, 800004, 1), (800001, 800004, 2);

-- 800111 a group-buy order of two vouchers (promotion 800001, to redeem at site 1), waiting for its
-- online payment (payment request 800111 sent to bank 101); 800112 the same for a mistyped amount.
INSERT INTO B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRMPHONE, STATUS, DHRQ, FKQK, FKFS, DDLX, DHFS, PSFS, FDBH, DHSL, XSJE,
  PSJE, TGJLBH, WLDW) VALUES
  (800111, 1, 800001, '样例乙', '13980080001', 0, sysdate, 0, 1, 0, 0, 0, '1', 2, 60, 0, 800001, '1');
INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, ERPBMDM, SPSL, THSL, LSDJ, CJJ, ZKJE, XSJE, ZKDBH) VALUES
  (800111, 0, 0, 800004, '样例双人套餐券', '01', '1', 2, '0101', 2, 0, 88, 30, 116, 60, '800001');
INSERT INTO B2C_DHDFKFS_BANK (DHDBH, BANKID, ZFDBH, ORDERTIME, STATUS, JE) VALUES (800111, 101, '800111', sysdate, 0, 60);

-- A voucher verifier (operator 800001, login tg800001) of site 1 of supplier 800001.
INSERT INTO B2C_CZY (RYID, NAME, LOGNAME, TYPE, PERSON_ID, PASSWORD)
  VALUES (800001, '样例验证员', 'tg800001', 1, 800001, pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('tg800001', 1));
INSERT INTO B2C_CZYWLDWFD (RYID, WLDWCODE, INX) VALUES (800001, '800001', 1);

-- Dashboard messages (pending tasks): orders to approve and paid orders to ship (B = the order); the orders
-- above belong to department 2.
UPDATE B2C_DHD SET DEPTID = 2 WHERE JLBH BETWEEN 800101 AND 800199;
INSERT INTO B2C_MESSAGE (INX, "SQL", NAME, MESSAGE, MENU_ID, URL) VALUES
  (1, 'select count(1) CNT from B2C_DHD B where B.STATUS = 0 and B.DDLX = 0', '订单审核', '待审核订单', 4200508, 'Page_Base/OrderCheck/OrderCheck.aspx'),
  (2, 'select count(1) CNT from B2C_DHD B where B.STATUS = 1 and B.FKQK = 1', '订单配货', '已审核待配货订单', 4200509, 'Page_Base/OrderKdph/OrderKdph.aspx');
