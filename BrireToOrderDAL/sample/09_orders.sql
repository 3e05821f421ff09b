-- Orders for trying the order list and one order: a supplier, three products of store 1,
-- a member and five orders (ids 100000-199999). 100101 unpaid and unapproved; 100102 paid online,
-- approved, with an invoice request; 100103 shipped by SF with waybill SF100103; 100104 short-picked;
-- 100105 a delivery-platform order (channel 200006).
INSERT INTO B2C_WLDW (CODE, NAME) VALUES ('100001', '样例供应商');
INSERT INTO SPXX (SP_ID, ERPSP_ID, SHDM, ERPSPCODE, ZCSP, UNIT, NAME, WLDW) VALUES
  (100001, '100001', '01', 'A100001', 1, '个', '样例苹果', '100001'),
  (100002, '100002', '01', 'A100002', 1, '袋', '样例大米', '100001'),
  (100003, '100003', '01', 'A100003', 1, '瓶', '样例酱油', '100001');
INSERT INTO SPXSM (XSMSP_ID, ERPXSMSP_ID, NAME, SBID, SPCODE, HSMSP_ID, STATUS, THBJ) VALUES
  (100001, '100001', '样例苹果', 1, 'A100001', 100001, 1, 1),
  (100002, '100002', '样例大米', 1, 'A100002', 100002, 1, 1),
  (100003, '100003', '样例酱油', 1, 'A100003', 100003, 1, 1);
INSERT INTO SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL) VALUES
  (100001, '1', 100001, 2, 5, 100), (100002, '1', 100002, 2, 40, 100), (100003, '1', 100003, 2, 12.5, 100);
INSERT INTO B2C_SPXSM (XSMSP_ID, FDBH, XSMSPCODE, SHDM, DEPTID, SBID, THBJ, NAME, WLDW, LSDJ) VALUES
  (100001, '1', 'A100001', '01', 2, 1, 1, '样例苹果', '100001', 5),
  (100002, '1', 'A100002', '01', 2, 1, 1, '样例大米', '100001', 40),
  (100003, '1', 'A100003', '01', 2, 1, 1, '样例酱油', '100001', 12.5);
INSERT INTO B2C_HYXX (ID, MPHONE, NAME, STATUS) VALUES (100001, '13900100001', '样例会员', 1);
INSERT INTO B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRMPHONE, PSQYDM, PSQYMC, PSGS, PSGSSJ, KDJLBH, PSDJH,
  STATUS, DHRQ, FKQK, FKFS, FKRQ, DDLX, DHFS, PSFS, QHBJ, CHANNEL_CODE, CHANNEL_JLBH, FDBH, DHSL, XSJE, PSJE,
  FP_STATUS, DEPTID, SD, DDZL) VALUES
  (100101, 0, 100001, '张三', '中心路2号', '13900100001', '110101', '东城区', 1, NULL, NULL, NULL,
   0, sysdate, 0, 0, NULL, 0, 3, 0, 0, 100002, NULL, '1', 3, 50, 10, 0, 2, 0, 1),
  (100102, 0, 100001, '李四', '中心路3号', '13900100002', '110101', '东城区', 1, NULL, NULL, NULL,
   1, sysdate, 1, 1, sysdate, 0, 3, 0, 0, 100002, NULL, '1', 2, 52.5, 0, 1, 2, 0, 1),
  (100103, 0, 100001, '王五', '中心路4号', '13900100003', '110101', '东城区', 1, 1, 100103, 'SF100103',
   3, sysdate, 1, 1, sysdate, 0, 3, 0, 0, 100002, NULL, '1', 1, 40, 10, 0, 2, 0, 1),
  (100104, 0, 100001, '赵六', '中心路5号', '13900100004', '110101', '东城区', 1, NULL, NULL, NULL,
   2, sysdate, 1, 1, sysdate, 0, 3, 0, 1, 100002, NULL, '1', 4, 50, 0, 0, 2, 0, 1),
  (100105, 0, 100001, '钱七', '中心路6号', '13900100005', '110101', '东城区', 1, NULL, NULL, NULL,
   1, sysdate, 1, 1, sysdate, 0, 3, 0, 0, 200006, 'MT100105', '1', 3, 50, 0, 0, 2, 0, 1);
INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, SPSL, THSL, LSDJ, CJJ, ZKJE, XSJE,
  SJJHSL, ZPBJ) VALUES
  (100101, 1, 0, 100001, '样例苹果', '01', '1', 2, 2, 0, 5, 5, 0, 10, NULL, 0),
  (100101, 2, 0, 100002, '样例大米', '01', '1', 2, 1, 0, 40, 40, 0, 40, NULL, 0),
  (100102, 1, 0, 100002, '样例大米', '01', '1', 2, 1, 0, 40, 40, 0, 40, NULL, 0),
  (100102, 2, 0, 100003, '样例酱油', '01', '1', 2, 1, 0, 12.5, 12.5, 0, 12.5, NULL, 0),
  (100103, 1, 0, 100002, '样例大米', '01', '1', 2, 1, 0, 40, 40, 0, 40, NULL, 0),
  (100104, 1, 0, 100001, '样例苹果', '01', '1', 2, 2, 0, 5, 5, 0, 10, 1, 0),
  (100104, 2, 0, 100002, '样例大米', '01', '1', 2, 1, 0, 40, 40, 0, 40, 1, 0),
  (100105, 1, 0, 100001, '样例苹果', '01', '1', 2, 2, 0, 5, 5, 0, 10, NULL, 0),
  (100105, 2, 0, 100002, '样例大米', '01', '1', 2, 1, 0, 40, 40, 0, 40, NULL, 0);
INSERT INTO B2C_DHDFKFS (JLBH, FKFS, FKJE, YFJE, FKRQ, FKFSNAME) VALUES
  (100102, 101, 52.5, 0, sysdate, '在线支付'), (100103, 101, 50, 10, sysdate, '在线支付'),
  (100104, 101, 50, 0, sysdate, '在线支付'), (100105, 101, 50, 0, sysdate, '在线支付');
INSERT INTO B2C_DHDFPJL (JLBH, FPLX, FPNR, FPTYPE, FPTT, STATUS) VALUES (100102, 0, '食品', 1, '样例公司', 0);
INSERT INTO B2C_DHDZT (JLBH, STEP, STATUS, FLAG, CZRQ, CZRMC, CZR) VALUES
  (100102, 1, 1, 1, sysdate, '系统管理员', 1), (100103, 1, 1, 1, sysdate, '系统管理员', 1),
  (100103, 3, 3, 1, sysdate, '系统管理员', 1), (100104, 1, 1, 1, sysdate, '系统管理员', 1),
  (100105, 1, 1, 1, sysdate, '系统管理员', 1);
INSERT INTO B2C_EXPRESS (JLBH, DHR, STATUS, PSGS, PSGSSJ, PSDJH, PHRQ, FHRQ, DJSJ) VALUES
  (100103, 100001, 3, 1, 1, 'SF100103', sysdate - INTERVAL 1 DAY, sysdate, sysdate - INTERVAL 1 DAY);
INSERT INTO B2C_PRINT (DJLX, JLBH, DYSJ, DYRMC, DYR) VALUES (1, 100103, sysdate, '系统管理员', 1);
