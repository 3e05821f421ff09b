-- Stored procedures of returns, settlement statements, group-buy redemptions and outbound data.
-- Parameter names are the property names of the callers' parameter classes (the data provider binds by name).
-- A message left NULL means success; the callers run them inside their own transactions (no COMMIT here).
-- B2CMakeJSDOne is not here: its only caller (OrderJsdDAL.makejsd) is called by nobody.
DELIMITER //

-- B2CUpdateThdItemZkje: the return lines of V_THDBH carry the original line's sale and discount amounts
-- prorated by quantity; when a line is now returned in full, this return takes what the original line
-- still holds, so that all returns together cancel it exactly. The header total follows the lines.
CREATE OR REPLACE PROCEDURE B2CUpdateThdItemZkje(V_THDBH IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_dhdbh NUMBER;
  v_sl NUMBER;
  v_xsje NUMBER;
  v_zkje NUMBER;
BEGIN
  SELECT DHDBH INTO v_dhdbh FROM B2C_DHD WHERE JLBH = V_THDBH AND DDLX IN (1, 6);
  FOR r IN (SELECT O.INX, O.SPSL, NVL(O.XSJE, 0) XSJE, NVL(O.ZKJE, 0) ZKJE
              FROM B2C_DHDITEM L, B2C_DHDITEM O WHERE L.JLBH = V_THDBH AND O.JLBH = v_dhdbh AND O.INX = L.INX) LOOP
    -- what the other live returns (not cancelled or refused) of the order took of this line
    SELECT NVL(SUM(I.SPSL), 0), NVL(SUM(I.XSJE), 0), NVL(SUM(I.ZKJE), 0) INTO v_sl, v_xsje, v_zkje
      FROM B2C_DHDITEM I, B2C_DHD T
     WHERE T.DHDBH = v_dhdbh AND T.DDLX IN (1, 6) AND T.STATUS NOT IN (-1, 10) AND T.JLBH <> V_THDBH
       AND I.JLBH = T.JLBH AND I.INX = r.INX;
    UPDATE B2C_DHDITEM SET XSJE = -(r.XSJE + v_xsje), ZKJE = -(r.ZKJE + v_zkje)
     WHERE JLBH = V_THDBH AND INX = r.INX AND r.SPSL + v_sl + SPSL = 0;
  END LOOP;
  UPDATE B2C_DHD SET XSJE = (SELECT SUM(XSJE) FROM B2C_DHDITEM WHERE JLBH = V_THDBH) WHERE JLBH = V_THDBH;
EXCEPTION
  WHEN NO_DATA_FOUND THEN
    V_YHMSG := '退货单不存在';
    V_ERRORMSG := 'B2C_DHD ' || V_THDBH || ' is no return order';
END;
//

-- B2CProcTHDHD: the refund rows (B2C_DHDFKFS, negative amounts) of return V_JLBH. V_QMQJE, when given, is
-- the coupon value given back instead of money (method 30, shown by the return page with its sign
-- turned). The goods and freight of the return less that value are refunded over the original
-- order's payment methods in proportion to what each paid; rows already there (set by the approval)
-- stay as they are, so later calls change only the method-30 row.
CREATE OR REPLACE PROCEDURE B2CProcTHDHD(V_JLBH IN NUMBER, V_QMQJE IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_dhdbh NUMBER;
  v_left NUMBER;
  v_paid NUMBER;
  v_n NUMBER;
  v_i NUMBER := 0;
  v_rate NUMBER;
  v_je NUMBER;
BEGIN
  -- freight back whatever its sign (a terminated order's return carries the order's PSJE as it is)
  SELECT DHDBH, ABS(NVL(PSJE, 0)) - NVL(XSJE, 0) INTO v_dhdbh, v_left FROM B2C_DHD WHERE JLBH = V_JLBH AND DDLX IN (1, 6);
  IF V_QMQJE IS NOT NULL THEN
    DELETE FROM B2C_DHDFKFS WHERE JLBH = V_JLBH AND FKFS = 30;
    IF V_QMQJE <> 0 THEN
      INSERT INTO B2C_DHDFKFS (JLBH, FKFS, FKJE, FKFSNAME)
        VALUES (V_JLBH, 30, -V_QMQJE, (SELECT NAME FROM B2C_FKFS WHERE ID = 30));
    END IF;
  END IF;
  SELECT COUNT(1) INTO v_n FROM B2C_DHDFKFS WHERE JLBH = V_JLBH AND FKFS <> 30;
  IF v_n > 0 THEN
    RETURN;
  END IF;
  SELECT v_left + NVL(SUM(FKJE), 0) INTO v_left FROM B2C_DHDFKFS WHERE JLBH = V_JLBH AND FKFS = 30;
  SELECT NVL(SUM(FKJE), 0), COUNT(1) INTO v_paid, v_n FROM B2C_DHDFKFS WHERE JLBH = v_dhdbh AND FKFS <> 30 AND FKJE > 0;
  IF v_left <= 0 OR v_paid <= 0 THEN
    RETURN;
  END IF;
  v_left := LEAST(v_left, v_paid);
  v_rate := v_left / v_paid;
  FOR r IN (SELECT F.FKFS, F.FKJE, (SELECT NAME FROM B2C_FKFS WHERE ID = F.FKFS) NAME FROM B2C_DHDFKFS F
             WHERE F.JLBH = v_dhdbh AND F.FKFS <> 30 AND F.FKJE > 0 ORDER BY F.FKFS) LOOP
    v_i := v_i + 1;
    v_je := CASE WHEN v_i = v_n THEN v_left ELSE LEAST(ROUND(r.FKJE * v_rate, 2), v_left) END;
    v_left := v_left - v_je;
    INSERT INTO B2C_DHDFKFS (JLBH, FKFS, FKJE, FKRQ, FKFSNAME) VALUES (V_JLBH, r.FKFS, -v_je, SYSDATE, r.NAME);
  END LOOP;
EXCEPTION
  WHEN NO_DATA_FOUND THEN
    V_YHMSG := '退货单不存在';
    V_ERRORMSG := 'B2C_DHD ' || V_JLBH || ' is no return order';
END;
//

-- B2CProcCXD_TH: the promotions of the original order (B2C_DHDCX) give back what return V_JLBH takes:
-- the promotion's sold quantity of each returned product (B2C_CXDSP.XSSL) and the member's
-- participation (B2C_CXDCJJLITEM.SPSL; a participation returned in full is removed).
CREATE OR REPLACE PROCEDURE B2CProcCXD_TH(V_JLBH IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_hyid NUMBER;
  v_left NUMBER;
  v_sl NUMBER;
BEGIN
  SELECT DHR INTO v_hyid FROM B2C_DHD WHERE JLBH = V_JLBH AND DDLX IN (1, 6);
  FOR r IN (SELECT C.CXDBH, I.SP_ID, -SUM(I.SPSL) THSL
              FROM B2C_DHD T, B2C_DHDITEM I, B2C_DHDCX C, B2C_CXDSP S
             WHERE T.JLBH = V_JLBH AND I.JLBH = T.JLBH AND C.JLBH = T.DHDBH AND S.JLBH = C.CXDBH AND S.XSMSP_ID = I.SP_ID
             GROUP BY C.CXDBH, I.SP_ID) LOOP
    UPDATE B2C_CXDSP SET XSSL = GREATEST(NVL(XSSL, 0) - r.THSL, 0) WHERE JLBH = r.CXDBH AND XSMSP_ID = r.SP_ID;
    v_left := r.THSL;
    WHILE v_left > 0 LOOP
      SELECT MAX(SPSL) INTO v_sl FROM B2C_CXDCJJLITEM
       WHERE JLBH = r.CXDBH AND HYID = v_hyid AND STATUS IN (0, 1) AND SPSL > 0;
      EXIT WHEN v_sl IS NULL;
      IF v_sl <= v_left THEN
        DELETE FROM B2C_CXDCJJLITEM WHERE JLBH = r.CXDBH AND HYID = v_hyid AND STATUS IN (0, 1) AND SPSL = v_sl LIMIT 1;
        v_left := v_left - v_sl;
      ELSE
        UPDATE B2C_CXDCJJLITEM SET SPSL = SPSL - v_left
         WHERE JLBH = r.CXDBH AND HYID = v_hyid AND STATUS IN (0, 1) AND SPSL = v_sl LIMIT 1;
        v_left := 0;
      END IF;
    END LOOP;
  END LOOP;
EXCEPTION
  WHEN NO_DATA_FOUND THEN
    V_YHMSG := '退货单不存在';
    V_ERRORMSG := 'B2C_DHD ' || V_JLBH || ' is no return order';
END;
//

-- B2CExecJSDOne: approve settlement statement v_JLBH (STATUS 0 → 2) once all its lines are confirmed
-- (B2C_JSDITEM.STATUS 1); the header gets the totals of the lines and the approver v_ZXR (PERSON_ID).
CREATE OR REPLACE PROCEDURE B2CExecJSDOne(v_JLBH IN NUMBER, v_ZXR IN NUMBER, v_YHMsg OUT VARCHAR2, v_ErrorMsg OUT VARCHAR2)
AS
  v_status NUMBER;
  v_n NUMBER;
  v_open NUMBER;
BEGIN
  SELECT STATUS INTO v_status FROM B2C_JSD WHERE JLBH = v_JLBH FOR UPDATE;
  SELECT COUNT(1), NVL(SUM(CASE WHEN STATUS = 1 THEN 0 ELSE 1 END), 0) INTO v_n, v_open FROM B2C_JSDITEM WHERE JLBH = v_JLBH;
  IF v_status = 2 THEN
    v_YHMsg := '结算单已审核';
  ELSIF v_n = 0 THEN
    v_YHMsg := '结算单没有明细';
  ELSIF v_open > 0 THEN
    v_YHMsg := '结算单还有' || v_open || '笔未确认的明细,不能审核';
  ELSE
    UPDATE B2C_JSD M
       SET STATUS = 2, SHSJ = SYSDATE,
           SHRMC = NVL((SELECT MAX(PERSON_NAME) FROM RYXX WHERE PERSON_ID = v_ZXR), v_ZXR),
           DDJE = (SELECT SUM(DDJE) FROM B2C_JSDITEM WHERE JLBH = M.JLBH),
           JSJE = (SELECT SUM(JSJE) FROM B2C_JSDITEM WHERE JLBH = M.JLBH),
           KKJE = (SELECT SUM(NVL(DDJE, 0) - NVL(JSJE, 0)) FROM B2C_JSDITEM WHERE JLBH = M.JLBH),
           JZDSL = v_n
     WHERE JLBH = v_JLBH;
  END IF;
  v_ErrorMsg := v_YHMsg;
EXCEPTION
  WHEN NO_DATA_FOUND THEN
    v_YHMsg := '结算单不存在';
    v_ErrorMsg := 'B2C_JSD ' || v_JLBH || ' not found';
END;
//

-- B2CMAKETGQYZJL: redeem group-buy code v_ID at supplier site v_WLDWInx: the code is used and booked
-- (STATUS 1, SYRQ, JZBJ 1) and a redemption record B2C_TGQYZJL is written for the supplier settlement.
CREATE OR REPLACE PROCEDURE B2CMAKETGQYZJL(v_ID IN NUMBER, v_WLDWInx IN NUMBER, v_CZY IN NUMBER,
  v_YHMsg OUT VARCHAR2, v_ErrorMsg OUT VARCHAR2)
AS
  v_status NUMBER;
  v_dhdbh NUMBER;
  v_wldw VARCHAR2(20);
  v_jlbh NUMBER;
BEGIN
  SELECT STATUS, DHDBH, WLDW INTO v_status, v_dhdbh, v_wldw FROM B2C_TUANVERIFY WHERE ID = v_ID FOR UPDATE;
  IF NVL(v_status, -1) <> 0 THEN
    v_YHMsg := '此验证码不是未使用状态';
    v_ErrorMsg := v_YHMsg;
    RETURN;
  END IF;
  UPDATE B2C_TUANVERIFY SET STATUS = 1, SYRQ = SYSDATE, JZBJ = 1 WHERE ID = v_ID;
  B2CUpdateBHZT('B2C_TGQYZJL', v_jlbh);
  INSERT INTO B2C_TGQYZJL (JLBH, WLDW, MDID, DHDBH, BMDM, YZSJ)
    VALUES (v_jlbh, v_wldw, v_WLDWInx, v_dhdbh, (SELECT MIN(DEPTID) FROM B2C_DHDITEM WHERE JLBH = v_dhdbh), SYSDATE);
EXCEPTION
  WHEN NO_DATA_FOUND THEN
    v_YHMsg := '此验证码不存在';
    v_ErrorMsg := 'B2C_TUANVERIFY ' || v_ID || ' not found';
END;
//

-- B2CMakeJSDOneXNT: one supplier settlement statement (YTDM 888, STATUS 0) of every group-buy redemption
-- not yet settled: a line per redemption (JZDBH = DHDBH = B2C_TGQYZJL.JLBH, booked on the redemption
-- day) worth its share of the order's payments (each code of the order an equal share), less the
-- fees of the payment methods (B2C_FKFS.SXFBL); the payments go to B2C_JSDFKFSITEM.
CREATE OR REPLACE PROCEDURE B2CMakeJSDOneXNT
AS
  v_jlbh NUMBER;
BEGIN
  IF NOT EXISTS (SELECT 1 FROM B2C_TGQYZJL T WHERE NOT EXISTS (SELECT 1 FROM B2C_JSDITEM I, B2C_JSD J
                   WHERE J.JLBH = I.JLBH AND J.YTDM = '888' AND I.DHDBH = T.JLBH)) THEN
    RETURN;
  END IF;
  B2CUpdateBHZT('B2C_JSD', v_jlbh);
  INSERT INTO B2C_JSDFKFSITEM (JLBH, JZDBH, FKFS, SXFBL, DHDBH, FKJE)
    SELECT v_jlbh, T.JLBH, F.FKFS, NVL(S.SXFBL, 0), T.JLBH,
           ROUND(F.FKJE / (SELECT COUNT(1) FROM B2C_TUANVERIFY V WHERE V.DHDBH = T.DHDBH), 2)
      FROM B2C_TGQYZJL T JOIN B2C_DHDFKFS F ON F.JLBH = T.DHDBH LEFT JOIN B2C_FKFS S ON S.ID = F.FKFS
     WHERE F.FKJE <> 0
       AND NOT EXISTS (SELECT 1 FROM B2C_JSDITEM I, B2C_JSD J WHERE J.JLBH = I.JLBH AND J.YTDM = '888' AND I.DHDBH = T.JLBH);
  INSERT INTO B2C_JSDITEM (JLBH, JZDBH, STATUS, BMDM, JSJE, JZRQ, DHDBH, DDJE, PSJE_JS, MDID, WLDW)
    SELECT v_jlbh, T.JLBH, 0, NVL((SELECT MAX(B.BMDM) FROM BM B WHERE B.DEPTID = T.BMDM), T.BMDM),
           (SELECT NVL(SUM(P.FKJE - ROUND(P.FKJE * P.SXFBL, 2)), 0) FROM B2C_JSDFKFSITEM P WHERE P.JLBH = v_jlbh AND P.JZDBH = T.JLBH),
           TRUNC(NVL(T.YZSJ, SYSDATE)), T.JLBH,
           (SELECT NVL(SUM(P.FKJE), 0) FROM B2C_JSDFKFSITEM P WHERE P.JLBH = v_jlbh AND P.JZDBH = T.JLBH),
           0, T.MDID, T.WLDW
      FROM B2C_TGQYZJL T
     WHERE NOT EXISTS (SELECT 1 FROM B2C_JSDITEM I, B2C_JSD J WHERE J.JLBH = I.JLBH AND J.YTDM = '888' AND I.DHDBH = T.JLBH);
  INSERT INTO B2C_JSD (JLBH, YTDM, YTMC, KSRQ, JSRQ, STATUS, DJSJ)
    SELECT v_jlbh, '888', NVL((SELECT SHMC FROM B2C_SHDY WHERE SHDM = '888'), '协议供应商'), MIN(JZRQ), MAX(JZRQ), 0, SYSDATE
      FROM B2C_JSDITEM WHERE JLBH = v_jlbh;
END;
//

-- B2CExecJSDOneXNT: approve the part of unapproved statement v_JLBH that belongs to store v_MDID,
-- department v_BMDM and supplier v_WLDW: its confirmed lines (STATUS 1) and their payments move to a new
-- approved statement (STATUS 2) of that store/department/supplier with the totals; the rest stays, and
-- a statement left without lines is removed.
CREATE OR REPLACE PROCEDURE B2CExecJSDOneXNT(v_JLBH IN NUMBER, v_MDID IN NUMBER, v_BMDM IN VARCHAR2, v_WLDW IN VARCHAR2,
  v_ZXR IN NUMBER, v_YHMsg OUT VARCHAR2, v_ErrorMsg OUT VARCHAR2)
AS
  v_status NUMBER;
  v_n NUMBER;
  v_new NUMBER;
BEGIN
  SELECT STATUS INTO v_status FROM B2C_JSD WHERE JLBH = v_JLBH FOR UPDATE;
  SELECT COUNT(1) INTO v_n FROM B2C_JSDITEM
   WHERE JLBH = v_JLBH AND MDID = v_MDID AND BMDM = v_BMDM AND WLDW = v_WLDW AND STATUS = 1;
  IF v_status <> 0 THEN
    v_YHMsg := '结算单已审核';
  ELSIF v_n = 0 THEN
    v_YHMsg := '没有已确认的明细';
  ELSE
    B2CUpdateBHZT('B2C_JSD', v_new);
    INSERT INTO B2C_JSD (JLBH, YTDM, YTMC, KSRQ, JSRQ, STATUS, DJRMC, DJSJ, SHRMC, SHSJ, MDID, BMDM, WLDW,
                         DDJE, KKJE, JSJE, JZDSL, MDMC, BMMC, WLDWMC)
      SELECT v_new, M.YTDM, M.YTMC, MIN(A.JZRQ), MAX(A.JZRQ), 2, M.DJRMC, M.DJSJ,
             NVL((SELECT MAX(PERSON_NAME) FROM RYXX WHERE PERSON_ID = v_ZXR), v_ZXR), SYSDATE, v_MDID, v_BMDM, v_WLDW,
             SUM(A.DDJE), SUM(NVL(A.DDJE, 0) - NVL(A.JSJE, 0)), SUM(A.JSJE), COUNT(1),
             (SELECT MAX(MDMC) FROM B2C_MDDY WHERE MDID = v_MDID), (SELECT MAX(DEPT_NAME) FROM BM WHERE BMDM = v_BMDM),
             (SELECT MAX(NAME) FROM B2C_WLDW WHERE CODE = v_WLDW)
        FROM B2C_JSD M, B2C_JSDITEM A
       WHERE M.JLBH = v_JLBH AND A.JLBH = M.JLBH AND A.MDID = v_MDID AND A.BMDM = v_BMDM AND A.WLDW = v_WLDW AND A.STATUS = 1
       GROUP BY M.YTDM, M.YTMC, M.DJRMC, M.DJSJ;
    UPDATE B2C_JSDFKFSITEM SET JLBH = v_new
     WHERE JLBH = v_JLBH AND JZDBH IN (SELECT JZDBH FROM B2C_JSDITEM
             WHERE JLBH = v_JLBH AND MDID = v_MDID AND BMDM = v_BMDM AND WLDW = v_WLDW AND STATUS = 1);
    UPDATE B2C_JSDITEM SET JLBH = v_new
     WHERE JLBH = v_JLBH AND MDID = v_MDID AND BMDM = v_BMDM AND WLDW = v_WLDW AND STATUS = 1;
    DELETE FROM B2C_JSD WHERE JLBH = v_JLBH AND NOT EXISTS (SELECT 1 FROM B2C_JSDITEM WHERE JLBH = v_JLBH);
  END IF;
  v_ErrorMsg := v_YHMsg;
EXCEPTION
  WHEN NO_DATA_FOUND THEN
    v_YHMsg := '结算单不存在';
    v_ErrorMsg := 'B2C_JSD ' || v_JLBH || ' not found';
END;
//

-- B2CMAKEMODELDATA: the outbound data of API step V_STEPS (of V_APINAME): one CRM2JSON row (STATUS 0) for
-- every sales record (B2C_SKTXSJL, JLBH = the order) that the step has not got yet, its CONTENT the
-- record as JSON with its goods and payments.
CREATE OR REPLACE PROCEDURE B2CMAKEMODELDATA(V_APINAME IN VARCHAR2, V_STEPS IN VARCHAR2, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
BEGIN
  INSERT INTO CRM2JSON (STEPS, SKTNO, JLBH, CONTENT, STATUS)
    SELECT V_STEPS, X.SKTNO, X.JLBH,
           JSON_OBJECT('apiName', V_APINAME, 'jlbh', X.JLBH, 'shdm', X.SHDM, 'fdbh', X.ERPFDBH, 'sktno', X.SKTNO,
             'jzrq', TO_CHAR(X.JZRQ, 'yyyy-mm-dd hh24:mi:ss'), 'vipid', X.VIPID, 'viptype', X.VIPTYPE, 'sky', X.SKY,
             'sktnoOld', X.SKTNO_OLD, 'jlbhOld', X.JLBH_OLD,
             'goodsList', JSON_QUERY(NVL((SELECT JSON_ARRAYAGG(JSON_OBJECT('inx', C.INX, 'spId', C.SP_ID, 'xsmspId', C.XSMSP_ID,
                 'bmdm', C.BMDM, 'barcode', C.BARCODE, 'lsdj', C.LSDJ, 'xssl', C.XSSL, 'xsje', C.XSJE, 'zkje', C.ZKJE))
                 FROM B2C_SKTXSJLC C WHERE C.JLBH = X.JLBH), '[]'), '$'),
             'payList', JSON_QUERY(NVL((SELECT JSON_ARRAYAGG(JSON_OBJECT('skfs', M.ERPSKFS, 'skje', M.SKJE, 'yyje', M.YYJE))
                 FROM B2C_SKTXSJLM M WHERE M.JLBH = X.JLBH), '[]'), '$')),
           0
      FROM B2C_SKTXSJL X
     WHERE X.SKTNO IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM CRM2JSON J WHERE J.STEPS = V_STEPS AND J.SKTNO = X.SKTNO AND J.JLBH = X.JLBH);
END;
//

DELIMITER ;
