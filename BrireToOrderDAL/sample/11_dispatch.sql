-- Dispatch screens (waybills, picking, shipping, pickup): two members, three products of store 1 and five
-- orders (ids 300001-300005). 300001/300002 go to one consignee by carrier 1, 300003 by carrier 2,
-- 300004 is collected at pickup point 1; those four are approved (STATUS 1), 300005 is not.
INSERT INTO B2C_HYXX (ID, MPHONE, WOOL_NAME, NAME, STATUS) VALUES
  (300001, '13900300001', 'dispatch1', '张三', 1), (300002, '13900300002', 'dispatch2', '李四', 1);
INSERT INTO SPXSM (XSMSP_ID, NAME, SBID, SPCODE, HSMSP_ID, SZSPBJ, SPTYPE, STATUS, SPMZ) VALUES
  (300001, '苹果', 1, '300001', 300001, 0, 0, 1, 1.5), (300002, '牛奶', 1, '300002', 300002, 0, 0, 1, 1),
  (300003, '衬衫', 1, '300003', 300003, 0, 0, 1, 0.5);
INSERT INTO SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL) VALUES
  (300001, '1', 300001, 2, 10, 100), (300002, '1', 300002, 2, 5, 100), (300003, '1', 300003, 3, 80, 100);
INSERT INTO B2C_SPXSM (XSMSP_ID, FDBH, SHDM, DEPTID, SBID, NAME, LSDJ) VALUES
  (300001, '1', '01', 2, 1, '苹果', 10), (300002, '1', '01', 2, 1, '牛奶', 5), (300003, '1', '01', 3, 1, '衬衫', 80);
INSERT INTO SPXSM_DM (XSMSP_ID, TYPE, "KEY") VALUES
  (300001, 1, 'P300001'), (300001, 2, '6900000300001'), (300002, 1, 'P300002'), (300002, 2, '6900000300002'),
  (300003, 1, 'P300003'), (300003, 2, '6900000300003');
INSERT INTO B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRMPHONE, PSQYDM, PSQYMC, PSGS, STATUS, DHRQ, FKQK,
  FKFS, DDLX, DHFS, PSFS, ZTDD, DEPTID, DHSL, XSJE, PSJE, DDZL, FDBH) VALUES
  (300001, 0, 300001, '张三', '中心路2号', '13900300001', '110101', '东城区', 1, 1, SYSDATE, 1, 1, 0, 0, 0, NULL, 1, 3, 25, 0, 3.5, '1'),
  (300002, 0, 300001, '张三', '中心路2号', '13900300001', '110101', '东城区', 1, 1, SYSDATE, 1, 1, 0, 0, 0, NULL, 1, 2, 20, 0, 3, '1'),
  (300003, 0, 300002, '李四', '中心路3号', '13900300002', '110101', '东城区', 2, 1, SYSDATE, 1, 1, 0, 0, 0, NULL, 1, 1, 80, 0, 0.5, '1'),
  (300004, 0, 300002, '李四', '中心店服务台', '13900300002', '110101', '东城区', 1, 1, SYSDATE, 1, 1, 0, 0, 1, 1, 1, 2, 10, 0, 2, '1'),
  (300005, 0, 300002, '李四', '中心路3号', '13900300002', '110101', '东城区', 2, 0, SYSDATE, 1, 1, 0, 0, 0, NULL, 1, 1, 5, 0, 1, '1');
INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SPSL, LSDJ, XSJE, FDBH, SHDM, DEPTID, BMDM, YZM) VALUES
  (300001, 1, 0, 300001, '苹果', 1, 10, 10, '1', '01', 2, '0101', '300111'),
  (300001, 2, 0, 300002, '牛奶', 2, 5, 10, '1', '01', 2, '0101', '300111'),
  (300002, 1, 0, 300001, '苹果', 2, 10, 20, '1', '01', 2, '0101', '300222'),
  (300003, 1, 0, 300003, '衬衫', 1, 80, 80, '1', '01', 3, '0102', '300333'),
  (300004, 1, 0, 300002, '牛奶', 2, 5, 10, '1', '01', 2, '0101', '300444'),
  (300005, 1, 0, 300002, '牛奶', 1, 5, 5, '1', '01', 2, '0101', '300555');
INSERT INTO B2C_DHDFKFS (JLBH, FKFS, FKJE, FKRQ) VALUES
  (300001, 101, 25, SYSDATE), (300002, 101, 20, SYSDATE), (300003, 101, 80, SYSDATE), (300004, 101, 10, SYSDATE),
  (300005, 101, 5, SYSDATE);
-- A running freight rule sheet of carrier 1 (SF): up to 3 kg 8, up to 10 kg 15, above 30.
INSERT INTO B2C_CARRYGZD (JLBH, TITLE, STATUS, CARRYID) VALUES (300001, '顺丰按重量', 2, 1);
INSERT INTO B2C_CARRYGZDITEM (JLBH, INX, JEXX, ZLXX) VALUES (300001, 1, '8', '3'), (300001, 2, '15', '10'), (300001, 3, '30', NULL);
