-- Stored procedures of the order flow: cart promotions, temporary order, order, split, payment split,
-- waybills, picking, shipping, sales record, cancel and freight. The data provider binds each parameter
-- by name from the property of the same name of the caller's parameter object (Proc_XXXInfo).
-- Order STATUS (B2C_DEFINE type 100): 0 unchecked, 1 checked, 11 cancelled, 12 split (children point
-- to the parent by DHDBH). New record numbers come from B2CUpdateBHZT.
-- B2CPROCDHDPH, B2CPROCDHDFH and B2CCancleDHD report errors by raising them: their callers read no
-- output and fail only on an exception. The others answer in V_YHMSG (user) / V_ERRORMSG.
DELIMITER //

-- B2CCALCYF(carrier company, weight in kg, member or NULL): freight from the running carrier rule
-- sheets (B2C_CARRYGZD STATUS 2 within KSRQ..JSRQ, of the company's carrier or of none). Each rule line
-- is a weight band: ZLXX the highest weight it takes (empty: any), JEXX its freight; lines limited to a
-- product group (SPGPID) are not used. Without a member only sheets for everyone (HYGPID empty) count,
-- with one also those of his member group. The cheapest band wins; NULL when none applies.
CREATE OR REPLACE FUNCTION B2CCALCYF(p_psgs NUMBER, p_zl NUMBER, p_hyid NUMBER) RETURN NUMBER
AS
  v_je NUMBER;
BEGIN
  SELECT MIN(I.JEXX + 0) INTO v_je
    FROM B2C_CARRYGZD G, B2C_CARRYGZDITEM I
   WHERE I.JLBH = G.JLBH AND G.STATUS = 2
     AND NVL(G.KSRQ, SYSDATE) <= SYSDATE AND NVL(G.JSRQ, SYSDATE) >= SYSDATE
     AND (G.CARRYID IS NULL OR G.CARRYID = (SELECT MAX(CARRYID) FROM B2C_CARRYCOMPANY WHERE ID = p_psgs))
     AND I.SPGPID IS NULL AND I.JEXX REGEXP '^[0-9]+([.][0-9]+)?$'
     AND (I.ZLXX IS NULL OR (I.ZLXX REGEXP '^[0-9]+([.][0-9]+)?$' AND NVL(p_zl, 0) <= I.ZLXX + 0))
     AND (G.HYGPID IS NULL OR EXISTS (SELECT 1 FROM B2C_HYGROUP P, B2C_HYGROUPITEM M, B2C_HYXX H
           WHERE P.JLBH = G.HYGPID AND P.STATUS = 2 AND M.JLBH = P.JLBH AND H.ID = p_hyid
             AND (M.VIPTYPE = H.VIPTYPE OR M.ZCBJ = H.ZCBJ OR M.HYID = H.ID)));
  RETURN ROUND(v_je, 2);
END;
//

-- B2CProcCXDBASE: the special prices of the member's cart (one order source). Every line gets the
-- cheapest running promotion of its product (B2C_CXD STATUS 2 in its dates, of its store or of all,
-- B2C_CXDSP.NEWLSDJ below the cart price, quantity limits of the line and of the promotion not
-- exceeded): CXDBH, ZKJE = YXZKJE = (LSDJ - NEWLSDJ) * XSSL, and a B2C_CARTSPCXITEM row.
CREATE OR REPLACE PROCEDURE B2CProcCXDBASE(V_HYID IN NUMBER, V_DDLY IN NUMBER, V_YHMSG OUT VARCHAR2,
  V_ERRORMSG OUT VARCHAR2)
AS
BEGIN
  DELETE FROM B2C_CARTSPCXITEM
   WHERE ID = V_HYID AND SP_ID IN (SELECT SP_ID FROM B2C_CART WHERE ID = V_HYID AND DDLY = V_DDLY);
  UPDATE B2C_CART SET CXDBH = NULL, ZKJE = 0, YXZKJE = 0 WHERE ID = V_HYID AND DDLY = V_DDLY;
  FOR c IN (SELECT SP_ID, FDBH, LSDJ, XSSL FROM B2C_CART WHERE ID = V_HYID AND DDLY = V_DDLY ORDER BY SP_ID, FDBH) LOOP
    FOR p IN (SELECT X.JLBH, S.NEWLSDJ FROM B2C_CXD X, B2C_CXDSP S
               WHERE S.JLBH = X.JLBH AND S.XSMSP_ID = c.SP_ID AND X.STATUS = 2
                 AND SYSDATE BETWEEN NVL(X.KSRQ, SYSDATE) AND NVL(X.JSRQ, SYSDATE)
                 AND (X.FDBH IS NULL OR X.FDBH = c.FDBH) AND S.NEWLSDJ < c.LSDJ
                 AND (NVL(S.LIMIT_NUM, 0) = 0 OR NVL(S.XSSL, 0) + c.XSSL <= S.LIMIT_NUM)
                 AND (NVL(X.TOTALNUM, 0) = 0
                      OR (SELECT NVL(SUM(XSSL), 0) FROM B2C_CXDSP WHERE JLBH = X.JLBH) + c.XSSL <= X.TOTALNUM)
               ORDER BY S.NEWLSDJ, X.JLBH) LOOP
      UPDATE B2C_CART SET CXDBH = p.JLBH, ZKJE = ROUND((c.LSDJ - p.NEWLSDJ) * c.XSSL, 2),
             YXZKJE = ROUND((c.LSDJ - p.NEWLSDJ) * c.XSSL, 2)
       WHERE ID = V_HYID AND DDLY = V_DDLY AND SP_ID = c.SP_ID AND FDBH = c.FDBH;
      INSERT INTO B2C_CARTSPCXITEM (ID, SP_ID, CXDBH, XSSL) VALUES (V_HYID, c.SP_ID, p.JLBH, c.XSSL);
      EXIT;
    END LOOP;
  END LOOP;
END;
//

-- B2CREFRESHCART: the member's cart brought up to date before it is shown or priced: lines whose product is
-- off sale, not kept by the line's store or out of web stock (B2CKMSL - ZDKCSL) are deselected; the
-- selected lines get the current price (special price TJ when TJBJ is 1, else the web price WEBXJ or
-- LSDJ of the store; lines of order source 13 keep the price the till gave) and at most the stock.
CREATE OR REPLACE PROCEDURE B2CREFRESHCART(V_USERID IN NUMBER)
AS
BEGIN
  UPDATE B2C_CART C SET SELBJ = 0
   WHERE C.ID = V_USERID AND NOT EXISTS (SELECT 1 FROM SPXSM S, SPXSMKC K
           WHERE S.XSMSP_ID = C.SP_ID AND K.XSMSP_ID = C.SP_ID AND K.FDBH = C.FDBH AND S.STATUS = 0
             AND NVL(K.B2CKMSL, 0) - NVL(K.ZDKCSL, 0) > 0);
  UPDATE B2C_CART C
     SET XSSL = (SELECT LEAST(C.XSSL, K.B2CKMSL - NVL(K.ZDKCSL, 0)) FROM SPXSMKC K WHERE K.XSMSP_ID = C.SP_ID AND K.FDBH = C.FDBH),
         LSDJ = CASE WHEN C.DDLY = 13 THEN C.LSDJ ELSE (SELECT CASE WHEN S.TJBJ = 1 THEN S.TJ ELSE NVL(K.WEBXJ, K.LSDJ) END
                  FROM SPXSM S, SPXSMKC K WHERE S.XSMSP_ID = C.SP_ID AND K.XSMSP_ID = C.SP_ID AND K.FDBH = C.FDBH) END,
         TJBJ = (SELECT NVL(TJBJ, 0) FROM SPXSM WHERE XSMSP_ID = C.SP_ID)
   WHERE C.ID = V_USERID AND C.SELBJ = 1;
END;
//

-- B2CMAKETMPDHD: a temporary order (new number V_JLBH of the B2C_DHD counter) from the member's selected
-- cart lines of one order source, in B2C_TMPDHDITEM2 (lines with prices and discounts, discount =
-- YXZKJE + HTZKJE of the cart) and B2C_TMPDHDITEM (the same lines for the ERP/CRM checks).
CREATE OR REPLACE PROCEDURE B2CMAKETMPDHD(V_HYID IN NUMBER, V_DDLY IN NUMBER, V_JLBH OUT NUMBER,
  V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_cnt NUMBER;
BEGIN
  SELECT COUNT(1) INTO v_cnt FROM B2C_CART WHERE ID = V_HYID AND DDLY = V_DDLY AND SELBJ = 1 AND XSSL > 0;
  IF v_cnt = 0 THEN
    V_YHMSG := '购物车中没有选中的商品';
    RETURN;
  END IF;
  FOR c IN (SELECT C.SP_ID, S.NAME FROM B2C_CART C LEFT JOIN SPXSM S ON S.XSMSP_ID = C.SP_ID
             WHERE C.ID = V_HYID AND C.DDLY = V_DDLY AND C.SELBJ = 1 AND C.XSSL > 0
               AND (NVL(S.STATUS, -1) <> 0
                    OR NOT EXISTS (SELECT 1 FROM SPXSMKC K WHERE K.XSMSP_ID = C.SP_ID AND K.FDBH = C.FDBH))) LOOP
    V_YHMSG := '商品' || NVL(c.NAME, c.SP_ID) || '已下架';
    RETURN;
  END LOOP;
  CALL B2CUpdateBHZT('B2C_DHD', V_JLBH);
  INSERT INTO B2C_TMPDHDITEM2 (JLBH, INX, SP_ID, HTZKJE, ZKJE, SHDM, SPSL, XSJE, CJJ, LSDJ, FDBH, DDLY)
  SELECT V_JLBH, ROW_NUMBER() OVER (ORDER BY C.FDBH, C.SP_ID) - 1, C.SP_ID, NVL(C.HTZKJE, 0),
         NVL(C.YXZKJE, 0) + NVL(C.HTZKJE, 0), X.SHDM, C.XSSL,
         ROUND(C.LSDJ * C.XSSL - NVL(C.YXZKJE, 0) - NVL(C.HTZKJE, 0), 2),
         ROUND((C.LSDJ * C.XSSL - NVL(C.YXZKJE, 0) - NVL(C.HTZKJE, 0)) / C.XSSL, 2), C.LSDJ, C.FDBH, V_DDLY
    FROM B2C_CART C JOIN SPXSMKC K ON K.XSMSP_ID = C.SP_ID AND K.FDBH = C.FDBH
         LEFT JOIN SPXX X ON X.SP_ID = K.HSMSP_ID
   WHERE C.ID = V_HYID AND C.DDLY = V_DDLY AND C.SELBJ = 1 AND C.XSSL > 0;
  INSERT INTO B2C_TMPDHDITEM (JLBH, INX, SUBINX, XSJE, ERPBMDM, SHDM, FDBH, SP_ID, HWGSJ, GSJE, ZZSJE, XFSJE,
    HYID, SPSL)
  SELECT T.JLBH, T.INX, T.INX, T.XSJE, B.ERPBMDM, T.SHDM, T.FDBH, T.SP_ID, 0, 0, 0, 0, V_HYID, T.SPSL
    FROM B2C_TMPDHDITEM2 T JOIN SPXSMKC K ON K.XSMSP_ID = T.SP_ID AND K.FDBH = T.FDBH
         LEFT JOIN BM B ON B.DEPTID = K.DEPTID
   WHERE T.JLBH = V_JLBH;
END;
//

-- B2CMakeDHDBASE: the order V_DHDBH from the temporary order of that number. Refused with
-- 'active_over' when the promotion of a line (kept on the cart line) no longer runs. Writes B2C_DHD
-- (STATUS 0, consignee from the member's default address, region name, freight of B2CCALCYF for
-- delivery mode 0, weight, totals) and B2C_DHDITEM (promotion in ZKDBH, one pickup code YZM per order),
-- B2C_DHDCX, the sold quantities of B2C_CXDSP; removes the ordered cart lines and the temporary order.
CREATE OR REPLACE PROCEDURE B2CMakeDHDBASE(V_HYID IN NUMBER, V_DISTRICT IN VARCHAR2, V_PSFS IN NUMBER,
  V_PSGS IN NUMBER, V_DHDBH IN NUMBER, V_DHFS IN NUMBER, V_DDLY IN NUMBER, V_YHMSG OUT VARCHAR2,
  V_ERRORMSG OUT VARCHAR2)
AS
  CURSOR c_adr IS SELECT * FROM B2C_USERADDRESS WHERE HYID = V_HYID ORDER BY NVL(MRSHRBJ, 0) DESC, INX;
  v_adr B2C_USERADDRESS%ROWTYPE;
  v_cnt NUMBER;
  v_xsje NUMBER;
  v_dhsl NUMBER;
  v_zl NUMBER;
  v_fdbh VARCHAR2(20);
  v_deptid NUMBER;
  v_tg NUMBER;
  v_psje NUMBER := 0;
  v_qymc VARCHAR2(300);
  v_yzm VARCHAR2(6) := LPAD(FLOOR(RAND() * 1000000), 6, '0');
BEGIN
  SELECT COUNT(1) INTO v_cnt FROM B2C_TMPDHDITEM2 WHERE JLBH = V_DHDBH;
  IF v_cnt = 0 THEN
    V_YHMSG := '临时订单' || V_DHDBH || '不存在';
    RETURN;
  END IF;
  SELECT COUNT(1) INTO v_cnt FROM B2C_DHD WHERE JLBH = V_DHDBH;
  IF v_cnt > 0 THEN
    V_YHMSG := '订单' || V_DHDBH || '已提交';
    RETURN;
  END IF;
  SELECT COUNT(1) INTO v_cnt
    FROM B2C_TMPDHDITEM2 T, B2C_CART C, B2C_CXD X
   WHERE T.JLBH = V_DHDBH AND C.ID = V_HYID AND C.DDLY = V_DDLY AND C.SP_ID = T.SP_ID AND C.FDBH = T.FDBH
     AND X.JLBH = C.CXDBH
     AND (X.STATUS <> 2 OR SYSDATE NOT BETWEEN NVL(X.KSRQ, SYSDATE) AND NVL(X.JSRQ, SYSDATE));
  IF v_cnt > 0 THEN
    V_YHMSG := '活动已结束(active_over)';
    RETURN;
  END IF;
  SELECT MAX(CASE WHEN X.CXFS BETWEEN 16 AND 19 THEN X.JLBH END) INTO v_tg
    FROM B2C_TMPDHDITEM2 T, B2C_CART C, B2C_CXD X
   WHERE T.JLBH = V_DHDBH AND C.ID = V_HYID AND C.DDLY = V_DDLY AND C.SP_ID = T.SP_ID AND C.FDBH = T.FDBH
     AND X.JLBH = C.CXDBH;
  SELECT SUM(T.XSJE), SUM(T.SPSL), SUM(NVL(S.SPMZ, 0) * T.SPSL), MIN(T.FDBH) INTO v_xsje, v_dhsl, v_zl, v_fdbh
    FROM B2C_TMPDHDITEM2 T LEFT JOIN SPXSM S ON S.XSMSP_ID = T.SP_ID
   WHERE T.JLBH = V_DHDBH;
  SELECT MAX(K.DEPTID) INTO v_deptid FROM B2C_TMPDHDITEM2 T, SPXSMKC K
   WHERE T.JLBH = V_DHDBH AND T.INX = (SELECT MIN(INX) FROM B2C_TMPDHDITEM2 WHERE JLBH = V_DHDBH)
     AND K.XSMSP_ID = T.SP_ID AND K.FDBH = T.FDBH;
  IF NVL(V_PSFS, 0) = 0 AND NVL(V_PSGS, -1) <> -1 THEN
    v_psje := NVL(B2CCALCYF(V_PSGS, v_zl, V_HYID), 0);
  END IF;
  FOR d IN (SELECT MC FROM B2C_DISTRICT WHERE V_DISTRICT LIKE CODE || '%' ORDER BY LENGTH(CODE)) LOOP
    v_qymc := v_qymc || d.MC;
  END LOOP;
  OPEN c_adr;
  FETCH c_adr INTO v_adr;
  CLOSE c_adr;

  INSERT INTO B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRPOST, SHRPHONE, SHRMPHONE, SFZHM, PSQYDM, PSQYMC,
    PSGS, PSJE, STATUS, DHRQ, FKQK, FKFS, DDLX, DHFS, PSFS, JZBJ, SD, FDBH, DEPTID, DHSL, XSJE, DDZL, TGJLBH,
    HWGSJ, GSJE, ZZSJE, XFSJE, FP_STATUS)
  VALUES (V_DHDBH, V_DDLY, V_HYID, v_adr.SHRMC, v_adr.SHRADDRESS, v_adr.SHRPOST, v_adr.SHRPHONE,
    NVL(v_adr.SHRMPHONE, (SELECT MPHONE FROM B2C_HYXX WHERE ID = V_HYID)), v_adr.SFZHM, V_DISTRICT, v_qymc,
    V_PSGS, v_psje, 0, SYSDATE, 0, 1, 0, V_DHFS, V_PSFS, 0, 0, v_fdbh, v_deptid, v_dhsl, v_xsje, v_zl, v_tg,
    0, 0, 0, 0, 0);
  INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SPSL, THSL, LSDJ, CJJ, XSJE, ZKJE, HTZKJE, YHJE,
    MJJE, MJZKJE, SHDM, FDBH, DEPTID, BMDM, ERPBMDM, ZPBJ, TJBJ, DBSP_ID, ZKDBH, YZM, GSJE, ZZSJE, XFSJE,
    HWGSJ, PSJE)
  SELECT T.JLBH, T.INX, T.INX, T.SP_ID, getspsx(T.SP_ID), T.SPSL, 0, T.LSDJ, T.CJJ, T.XSJE, NVL(T.ZKJE, 0),
         NVL(T.HTZKJE, 0), 0, 0, 0, T.SHDM, T.FDBH, K.DEPTID, B.BMDM, B.ERPBMDM, 0, NVL(C.TJBJ, 0), T.DBSP_ID,
         C.CXDBH, v_yzm, 0, 0, 0, 0, 0
    FROM B2C_TMPDHDITEM2 T LEFT JOIN SPXSMKC K ON K.XSMSP_ID = T.SP_ID AND K.FDBH = T.FDBH
         LEFT JOIN BM B ON B.DEPTID = K.DEPTID
         LEFT JOIN B2C_CART C ON C.ID = V_HYID AND C.DDLY = V_DDLY AND C.SP_ID = T.SP_ID AND C.FDBH = T.FDBH
   WHERE T.JLBH = V_DHDBH;
  INSERT INTO B2C_DHDCX (JLBH, CXDBH, CXFS)
  SELECT DISTINCT V_DHDBH, X.JLBH, X.CXFS FROM B2C_DHDITEM I, B2C_CXD X WHERE I.JLBH = V_DHDBH AND X.JLBH = I.ZKDBH;
  UPDATE B2C_CXDSP P
     SET XSSL = NVL(XSSL, 0) + (SELECT SUM(I.SPSL) FROM B2C_DHDITEM I
                                 WHERE I.JLBH = V_DHDBH AND I.ZKDBH = P.JLBH AND I.SP_ID = P.XSMSP_ID)
   WHERE EXISTS (SELECT 1 FROM B2C_DHDITEM I WHERE I.JLBH = V_DHDBH AND I.ZKDBH = P.JLBH AND I.SP_ID = P.XSMSP_ID);
  DELETE FROM B2C_CARTSPCXITEM
   WHERE ID = V_HYID AND SP_ID IN (SELECT SP_ID FROM B2C_TMPDHDITEM2 WHERE JLBH = V_DHDBH);
  DELETE FROM B2C_CART
   WHERE ID = V_HYID AND DDLY = V_DDLY AND (SP_ID, FDBH) IN (SELECT SP_ID, FDBH FROM B2C_TMPDHDITEM2 WHERE JLBH = V_DHDBH);
  DELETE FROM B2C_TMPDHDITEM WHERE JLBH = V_DHDBH;
  DELETE FROM B2C_TMPDHDITEM2 WHERE JLBH = V_DHDBH;
END;
//

-- B2CSplitDHD: an order whose lines come from more than one merchant/store (SHDM, FDBH) gets one child
-- order per merchant/store (new number, DHDBH = the order, its lines with their INX/SUBINX, totals and
-- a share of the freight by amount) and becomes STATUS 12. V_JLBHSTR lists the children ('1,2');
-- NULL when the order needs no split. Discount and payment rows are copied by the later steps.
CREATE OR REPLACE PROCEDURE B2CSplitDHD(V_JLBH IN NUMBER, V_JLBHSTR OUT VARCHAR2, V_YHMSG OUT VARCHAR2)
AS
  v_cnt NUMBER;
  v_psje NUMBER;
  v_xsje NUMBER;
  v_left NUMBER;
  v_part NUMBER;
  v_n NUMBER := 0;
  v_new NUMBER;
BEGIN
  SELECT COUNT(1), NVL(MAX(PSJE), 0) INTO v_cnt, v_psje FROM B2C_DHD WHERE JLBH = V_JLBH;
  IF v_cnt = 0 THEN
    V_YHMSG := '订单' || V_JLBH || '不存在';
    RETURN;
  END IF;
  SELECT GROUP_CONCAT(JLBH ORDER BY JLBH) INTO V_JLBHSTR FROM B2C_DHD WHERE DHDBH = V_JLBH AND DDLX = 0;
  IF V_JLBHSTR IS NOT NULL THEN
    RETURN;
  END IF;
  SELECT COUNT(DISTINCT NVL(SHDM, '-') || '/' || NVL(FDBH, '-')), NVL(SUM(XSJE), 0) INTO v_cnt, v_xsje
    FROM B2C_DHDITEM WHERE JLBH = V_JLBH;
  IF v_cnt < 2 THEN
    RETURN;
  END IF;
  v_left := v_psje;
  FOR g IN (SELECT I.SHDM, I.FDBH, MIN(I.DEPTID) DEPTID, NVL(SUM(I.XSJE), 0) XSJE, SUM(I.SPSL) DHSL,
                   SUM(NVL(S.SPMZ, 0) * I.SPSL) DDZL, SUM(NVL(I.HWGSJ, 0)) HWGSJ, SUM(NVL(I.GSJE, 0)) GSJE,
                   SUM(NVL(I.ZZSJE, 0)) ZZSJE, SUM(NVL(I.XFSJE, 0)) XFSJE
              FROM B2C_DHDITEM I LEFT JOIN SPXSM S ON S.XSMSP_ID = I.SP_ID
             WHERE I.JLBH = V_JLBH GROUP BY I.SHDM, I.FDBH ORDER BY I.FDBH, I.SHDM) LOOP
    v_n := v_n + 1;
    IF v_n = v_cnt THEN
      v_part := v_left;
    ELSE
      v_part := ROUND(v_psje * CASE WHEN v_xsje <> 0 THEN g.XSJE / v_xsje ELSE 1 / v_cnt END, 2);
    END IF;
    v_left := v_left - v_part;
    CALL B2CUpdateBHZT('B2C_DHD', v_new);
    INSERT INTO B2C_DHD (JLBH, DHDBH, FDBH, DEPTID, XSJE, DHSL, DDZL, PSJE, HWGSJ, GSJE, ZZSJE, XFSJE, DDLY,
      HWGCKDM, DHR, SHRMC, SHRADDRESS, SHRPOST, SHRPHONE, SHRMPHONE, XWSHRQ, PSQYDM, PSQYMC, PSGS, PSGSSJ, STATUS,
      DHRQ, FKQK, FKFS, DDLX, DHFS, PSFS, CHANNEL_CODE, JZBJ, FKRQ, YHSTATUS, TGJLBH, ZTDD, BZ, FP_STATUS, SD,
      HDFKFS, CHANNEL_JLBH, TERMINAL, CWSHBJ, YHJZBJ, SFZHM, CHANNEL_APPID, WLDW)
    SELECT v_new, V_JLBH, g.FDBH, g.DEPTID, g.XSJE, g.DHSL, g.DDZL, v_part, g.HWGSJ, g.GSJE, g.ZZSJE, g.XFSJE,
      DDLY, HWGCKDM, DHR, SHRMC, SHRADDRESS, SHRPOST, SHRPHONE, SHRMPHONE, XWSHRQ, PSQYDM, PSQYMC, PSGS, PSGSSJ,
      STATUS, DHRQ, FKQK, FKFS, DDLX, DHFS, PSFS, CHANNEL_CODE, JZBJ, FKRQ, YHSTATUS, TGJLBH, ZTDD, BZ,
      FP_STATUS, 0, HDFKFS, CHANNEL_JLBH, TERMINAL, CWSHBJ, YHJZBJ, SFZHM, CHANNEL_APPID, WLDW
      FROM B2C_DHD WHERE JLBH = V_JLBH;
    INSERT INTO B2C_DHDITEM (JLBH, INX, YZM, DEPTID, SUBINX, XSJE, ERPBMDM, SHDM, FDBH, SPNAME, SP_ID, SPSL,
      THSL, ZKJE, CJJ, LSDJ, GSJE, ZZSJE, XFSJE, HTZKJE, SJJHSL, MJJE, ZKDBH, MJDBH, BZ, DBSP_ID, PSJE, BMDM,
      ZPBJ, YHJE, TJBJ, ERPJLBH, MJZKJE, CHANNEL_APPID, CHANNEL_JLBH, CRMBMDM, HWGSJ)
    SELECT v_new, INX, YZM, DEPTID, SUBINX, XSJE, ERPBMDM, SHDM, FDBH, SPNAME, SP_ID, SPSL, THSL, ZKJE, CJJ,
      LSDJ, GSJE, ZZSJE, XFSJE, HTZKJE, SJJHSL, MJJE, ZKDBH, MJDBH, BZ, DBSP_ID, PSJE, BMDM, ZPBJ, YHJE, TJBJ,
      ERPJLBH, MJZKJE, CHANNEL_APPID, CHANNEL_JLBH, CRMBMDM, HWGSJ
      FROM B2C_DHDITEM
     WHERE JLBH = V_JLBH AND NVL(SHDM, '-') = NVL(g.SHDM, '-') AND NVL(FDBH, '-') = NVL(g.FDBH, '-');
    V_JLBHSTR := CASE WHEN V_JLBHSTR IS NULL THEN CAST(v_new AS CHAR) ELSE V_JLBHSTR || ',' || v_new END;
  END LOOP;
  UPDATE B2C_DHD SET STATUS = 12 WHERE JLBH = V_JLBH;
END;
//

-- B2CSPLITSPSKFS: spreads each payment of the order (B2C_DHDFKFS: FKJE of which YFJE is freight) over
-- its lines by line amount into B2C_DHDSPFKFS (FKJE the goods part, YFJE the freight part; the last line
-- takes the rounding rest; YHQID -1 for payments without coupon). Rewrites the order's rows.
CREATE OR REPLACE PROCEDURE B2CSPLITSPSKFS(V_DHDBH IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_cnt NUMBER;
  v_sum NUMBER;
  v_n NUMBER;
  v_fk NUMBER;
  v_yf NUMBER;
  v_r NUMBER;
  v_fkje NUMBER;
  v_yfje NUMBER;
BEGIN
  SELECT COUNT(1), NVL(SUM(XSJE), 0) INTO v_cnt, v_sum FROM B2C_DHDITEM WHERE JLBH = V_DHDBH;
  IF v_cnt = 0 THEN
    V_YHMSG := '订单' || V_DHDBH || '没有商品';
    V_ERRORMSG := V_YHMSG;
    RETURN;
  END IF;
  DELETE FROM B2C_DHDSPFKFS WHERE JLBH = V_DHDBH;
  FOR f IN (SELECT F.FKFS, NVL(F.FKJE, 0) FKJE, NVL(F.YFJE, 0) YFJE, NVL(F.YHQID, -1) YHQID,
                   NVL(F.FKFSNAME, (SELECT NAME FROM B2C_FKFS WHERE ID = F.FKFS)) FKFSNAME
              FROM B2C_DHDFKFS F WHERE F.JLBH = V_DHDBH ORDER BY F.FKFS) LOOP
    v_n := 0;
    v_fk := f.FKJE - f.YFJE;
    v_yf := f.YFJE;
    FOR i IN (SELECT INX, SUBINX, SP_ID, NVL(XSJE, 0) XSJE FROM B2C_DHDITEM WHERE JLBH = V_DHDBH ORDER BY INX) LOOP
      v_n := v_n + 1;
      IF v_n = v_cnt THEN
        v_fkje := v_fk;
        v_yfje := v_yf;
      ELSE
        v_r := CASE WHEN v_sum <> 0 THEN i.XSJE / v_sum ELSE 1 / v_cnt END;
        v_fkje := ROUND((f.FKJE - f.YFJE) * v_r, 2);
        v_yfje := ROUND(f.YFJE * v_r, 2);
      END IF;
      INSERT INTO B2C_DHDSPFKFS (JLBH, INX, SUBINX, SP_ID, SKFS, FKJE, YFJE, YHQID, YHJE, FKFSNAME)
        VALUES (V_DHDBH, i.INX, i.SUBINX, i.SP_ID, f.FKFS, v_fkje, v_yfje, f.YHQID, 0, f.FKFSNAME);
      v_fk := v_fk - v_fkje;
      v_yf := v_yf - v_yfje;
    END LOOP;
  END LOOP;
END;
//

-- B2CCancleDHD: after the caller set the cancelled status: the order leaves its waybill, gives back the
-- promotion quantities of its lines (B2C_CXDSP.XSSL), and its child orders not yet shipped take its status.
CREATE OR REPLACE PROCEDURE B2CCancleDHD(V_JLBH IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_cnt NUMBER;
  v_status NUMBER;
  v_msg VARCHAR2(200);
BEGIN
  SELECT COUNT(1), MAX(STATUS) INTO v_cnt, v_status FROM B2C_DHD WHERE JLBH = V_JLBH;
  IF v_cnt = 0 THEN
    v_msg := '订单' || V_JLBH || '不存在';
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = v_msg;
  END IF;
  UPDATE B2C_CXDSP P
     SET XSSL = GREATEST(NVL(XSSL, 0) - (SELECT SUM(I.SPSL) FROM B2C_DHDITEM I
                                          WHERE I.JLBH = V_JLBH AND I.ZKDBH = P.JLBH AND I.SP_ID = P.XSMSP_ID), 0)
   WHERE EXISTS (SELECT 1 FROM B2C_DHDITEM I WHERE I.JLBH = V_JLBH AND I.ZKDBH = P.JLBH AND I.SP_ID = P.XSMSP_ID);
  UPDATE B2C_DHD SET STATUS = v_status, KDJLBH = NULL
   WHERE DHDBH = V_JLBH AND DDLX = 0 AND STATUS IN (0, 1, 2, 6, 8);
  UPDATE B2C_DHD SET KDJLBH = NULL WHERE JLBH = V_JLBH;
END;
//

-- A status-log row written without a STEP (the order's termination and its return order in
-- AOrderBLL.SaveRefundOrder) is the step of its STATUS, as the other steps are (5 = terminated).
CREATE OR REPLACE TRIGGER B2C_DHDZT_STEP BEFORE INSERT ON B2C_DHDZT FOR EACH ROW
BEGIN
  IF :NEW.STEP IS NULL THEN
    :NEW.STEP := :NEW.STATUS;
  END IF;
END;
//

-- B2CAUTOMAKEEXPRESS: puts the checked orders (STATUS 1) without waybill on new waybills (B2C_EXPRESS,
-- STATUS 0): orders of the same member, consignee, address, delivery mode, carrier and pickup point share
-- one, at most V_MAXNUMBER orders a waybill and V_LIMITNUM waybills a run. The run is one batch: PCH =
-- yyyymmdd and its number of the day in 5 digits, INX the waybill's place in it. V_KDJLBH lists the
-- new waybills.
CREATE OR REPLACE PROCEDURE B2CAUTOMAKEEXPRESS(V_KDJLBH IN OUT VARCHAR2, V_MAXNUMBER IN NUMBER,
  V_LIMITNUM IN NUMBER, V_MSG OUT VARCHAR2)
AS
  v_day VARCHAR2(8) := TO_CHAR(SYSDATE, 'YYYYMMDD');
  v_pch VARCHAR2(20);
  v_key VARCHAR2(2000);
  v_kd NUMBER;
  v_n NUMBER := 0;
  v_inx NUMBER := 0;
BEGIN
  V_KDJLBH := NULL;
  IF NVL(V_MAXNUMBER, 0) <= 0 OR NVL(V_LIMITNUM, 0) <= 0 THEN
    V_MSG := '每个快递单的订单数和每次生成的快递单数(配置1501、1502)必须大于0';
    RETURN;
  END IF;
  SELECT v_day || LPAD(NVL(MAX(SUBSTR(PCH, 9) + 0), 0) + 1, 5, '0') INTO v_pch
    FROM B2C_EXPRESS WHERE PCH LIKE v_day || '%';
  FOR d IN (SELECT JLBH, DHR, SHRMC, SHRADDRESS, SHRPOST, SHRPHONE, SHRMPHONE, XWSHRQ, PSQYDM, PSQYMC, PSGS,
                   PSGSSJ, DHR || '|' || SHRMC || '|' || SHRADDRESS || '|' || SHRMPHONE || '|' || PSFS || '|'
                   || PSGS || '|' || ZTDD || '|' || PSQYDM GKEY
              FROM B2C_DHD WHERE DDLX = 0 AND STATUS = 1 AND KDJLBH IS NULL
             ORDER BY GKEY, JLBH) LOOP
    IF v_kd IS NULL OR v_key <> d.GKEY OR v_n >= V_MAXNUMBER THEN
      EXIT WHEN v_inx >= V_LIMITNUM;
      CALL B2CUpdateBHZT('B2C_EXPRESS', v_kd);
      v_inx := v_inx + 1;
      v_n := 0;
      v_key := d.GKEY;
      INSERT INTO B2C_EXPRESS (JLBH, DHR, DJR, DJRMC, DJSJ, SHRMC, SHRADDRESS, SHRPOST, SHRPHONE, SHRMPHONE,
        XWSHRQ, STATUS, PSQYDM, PSQYMC, PSGS, PSGSSJ, INX, PCH)
      VALUES (v_kd, d.DHR, -1, '自动处理', SYSDATE, d.SHRMC, d.SHRADDRESS, d.SHRPOST, d.SHRPHONE, d.SHRMPHONE,
        d.XWSHRQ, 0, d.PSQYDM, d.PSQYMC, d.PSGS, NVL(d.PSGSSJ, d.PSGS), v_inx, v_pch);
      V_KDJLBH := CASE WHEN V_KDJLBH IS NULL THEN CAST(v_kd AS CHAR) ELSE V_KDJLBH || ',' || v_kd END;
    END IF;
    UPDATE B2C_DHD SET KDJLBH = v_kd WHERE JLBH = d.JLBH;
    v_n := v_n + 1;
  END LOOP;
END;
//

-- B2CPROCDHDPH: picking review of an order: lines without a picked quantity get the ordered quantity
-- less returns (SJJHSL), and the order's shortage flag QHBJ becomes 1 when a picked quantity differs.
CREATE OR REPLACE PROCEDURE B2CPROCDHDPH(V_JLBH IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_cnt NUMBER;
  v_msg VARCHAR2(200);
BEGIN
  SELECT COUNT(1) INTO v_cnt FROM B2C_DHD WHERE JLBH = V_JLBH;
  IF v_cnt = 0 THEN
    v_msg := '订单' || V_JLBH || '不存在';
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = v_msg;
  END IF;
  UPDATE B2C_DHDITEM SET SJJHSL = SPSL - NVL(THSL, 0) WHERE JLBH = V_JLBH AND SJJHSL IS NULL;
  SELECT COUNT(1) INTO v_cnt FROM B2C_DHDITEM WHERE JLBH = V_JLBH AND SPSL - NVL(THSL, 0) <> NVL(SJJHSL, 0);
  UPDATE B2C_DHD SET QHBJ = CASE WHEN v_cnt > 0 THEN 1 ELSE 0 END WHERE JLBH = V_JLBH;
END;
//

-- B2CPROCDHDFH: shipping of an order after the caller set its shipped status: the order gets the
-- shipping date, the operator of its latest status step and the waybill number/carrier of its waybill;
-- the waybill becomes shipped (STATUS 3) with the same date and operator.
CREATE OR REPLACE PROCEDURE B2CPROCDHDFH(V_JLBH IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_cnt NUMBER;
  v_kd NUMBER;
  v_czr NUMBER;
  v_czrmc VARCHAR2(100);
  v_msg VARCHAR2(200);
BEGIN
  SELECT COUNT(1), MAX(KDJLBH) INTO v_cnt, v_kd FROM B2C_DHD WHERE JLBH = V_JLBH;
  IF v_cnt = 0 THEN
    v_msg := '订单' || V_JLBH || '不存在';
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = v_msg;
  END IF;
  FOR z IN (SELECT CZR, CZRMC FROM B2C_DHDZT WHERE JLBH = V_JLBH ORDER BY CZRQ DESC, STEP DESC) LOOP
    v_czr := z.CZR;
    v_czrmc := z.CZRMC;
    EXIT;
  END LOOP;
  UPDATE B2C_EXPRESS SET STATUS = 3, FHRQ = SYSDATE, FHR = v_czr, FHRMC = v_czrmc
   WHERE JLBH = v_kd AND NVL(STATUS, 0) <> 3;
  UPDATE B2C_DHD
     SET FHRQ = SYSDATE, FHR = v_czr, FHRMC = v_czrmc,
         PSDJH = NVL((SELECT PSDJH FROM B2C_EXPRESS WHERE JLBH = v_kd), PSDJH),
         PSGSSJ = NVL((SELECT PSGSSJ FROM B2C_EXPRESS WHERE JLBH = v_kd), PSGSSJ)
   WHERE JLBH = V_JLBH;
END;
//

-- B2CMAKEXSJL: the POS sales record of a finished order, keyed by the order number: B2C_SKTXSJL (till and
-- cashier of the order's store, member card), B2C_SKTXSJLC (its lines) and B2C_SKTXSJLM (its payments in
-- the merchant's ERP payment codes); then JZBJ = 1. A split order only gets JZBJ = 1 (its children carry
-- the records). Refused for an order that has its record already.
CREATE OR REPLACE PROCEDURE B2CMAKEXSJL(V_DHDBH IN NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
  v_cnt NUMBER;
  v_jzbj NUMBER;
  v_dhr NUMBER;
  v_fdbh VARCHAR2(20);
  v_shdm VARCHAR2(20);
BEGIN
  SELECT COUNT(1), MAX(NVL(JZBJ, 0)), MAX(DHR) INTO v_cnt, v_jzbj, v_dhr FROM B2C_DHD WHERE JLBH = V_DHDBH;
  IF v_cnt = 0 THEN
    V_YHMSG := '订单' || V_DHDBH || '不存在';
    V_ERRORMSG := V_YHMSG;
    RETURN;
  END IF;
  IF v_jzbj = 1 THEN
    V_YHMSG := '订单' || V_DHDBH || '已生成销售记录';
    V_ERRORMSG := V_YHMSG;
    RETURN;
  END IF;
  SELECT COUNT(1) INTO v_cnt FROM B2C_DHD WHERE DHDBH = V_DHDBH AND DDLX = 0;
  IF v_cnt = 0 THEN
    SELECT MIN(FDBH), MIN(SHDM) INTO v_fdbh, v_shdm FROM B2C_DHDITEM WHERE JLBH = V_DHDBH;
    IF v_fdbh IS NULL THEN
      V_YHMSG := '订单' || V_DHDBH || '没有商品';
      V_ERRORMSG := V_YHMSG;
      RETURN;
    END IF;
    INSERT INTO B2C_SKTXSJL (JLBH, SHDM, SKTNO, JZRQ, VIPID, VIPTYPE, SKY, ERPFDBH)
    SELECT V_DHDBH, v_shdm, NVL(MAX(CASE WHEN M.SHDM = v_shdm THEN M.SKTNO END), MAX(M.SKTNO)), SYSDATE,
           (SELECT CRMHYK_NO FROM B2C_HYXX WHERE ID = v_dhr), (SELECT VIPTYPE FROM B2C_HYXX WHERE ID = v_dhr),
           NVL(MAX(CASE WHEN M.SHDM = v_shdm THEN M.SKY END), MAX(M.SKY)), v_fdbh
      FROM B2C_MDDY M WHERE M.ERPMDID = v_fdbh;
    INSERT INTO B2C_SKTXSJLC (JLBH, INX, SP_ID, XSMSP_ID, BMDM, LSDJ, BARCODE, XSJE, XSSL, YHJE, ZKJE, MBYH, ZKJE_MB)
    SELECT V_DHDBH, I.INX, K.HSMSP_ID, I.SP_ID, NVL(I.BMDM, B.BMDM), I.LSDJ,
           NVL((SELECT "KEY" FROM SPXSM_DM WHERE XSMSP_ID = I.SP_ID AND TYPE = 1),
               (SELECT "KEY" FROM SPXSM_DM WHERE XSMSP_ID = I.SP_ID AND TYPE = 8)),
           NVL(I.XSJE, 0), I.SPSL, NVL(I.YHJE, 0), NVL(I.ZKJE, 0), 0, 0
      FROM B2C_DHDITEM I LEFT JOIN SPXSMKC K ON K.XSMSP_ID = I.SP_ID AND K.FDBH = I.FDBH
           LEFT JOIN BM B ON B.DEPTID = NVL(I.DEPTID, K.DEPTID)
     WHERE I.JLBH = V_DHDBH;
    INSERT INTO B2C_SKTXSJLM (JLBH, ERPSKFS, SKJE, YYJE)
    SELECT V_DHDBH, NVL((SELECT ERPFKFS FROM B2C_FKFSDZ WHERE SHDM = v_shdm AND B2CFKFS = F.FKFS), F.FKFS),
           NVL(F.FKJE, 0), NVL(F.YYJE, 0)
      FROM B2C_DHDFKFS F WHERE F.JLBH = V_DHDBH;
  END IF;
  UPDATE B2C_DHD SET JZBJ = 1 WHERE JLBH = V_DHDBH;
END;
//

-- B2CCALCPSJESJ: the actual freight of a waybill by carrier company and weight (B2CCALCYF, rule sheets
-- for everyone); 0 with a message when no rule applies. The district is not used: the rule sheets have
-- no region list.
CREATE OR REPLACE PROCEDURE B2CCALCPSJESJ(V_DISTRICT IN VARCHAR2, V_PSGS IN NUMBER, V_SUMZL IN NUMBER,
  V_PSJE OUT NUMBER, V_YHMSG OUT VARCHAR2, V_ERRORMSG OUT VARCHAR2)
AS
BEGIN
  V_PSJE := B2CCALCYF(V_PSGS, V_SUMZL, NULL);
  IF V_PSJE IS NULL THEN
    V_PSJE := 0;
    V_YHMSG := '快递公司' || V_PSGS || '没有适用的运费规则';
    V_ERRORMSG := V_YHMSG;
  END IF;
END;
//

-- B2CCALCCARTORDHDPSJE: the freight of the member's cart (the lines of flash sale V_QGDBH, else the
-- selected lines of the order source) by weight for home delivery (mode 0) with a carrier: V_YPSJE by the
-- rule sheets for everyone, V_PSJE also with those of the member's group; 0 for other delivery modes.
CREATE OR REPLACE PROCEDURE B2CCALCCARTORDHDPSJE(V_QGDBH IN VARCHAR2, V_DDLY IN NUMBER, V_HYID IN NUMBER,
  V_DISTRICT IN VARCHAR2, V_PSFS IN NUMBER, V_PSGS IN NUMBER, V_PSJE OUT NUMBER, V_YPSJE OUT NUMBER)
AS
  v_zl NUMBER;
BEGIN
  V_PSJE := 0;
  V_YPSJE := 0;
  IF NVL(V_PSFS, 0) <> 0 OR NVL(V_PSGS, -1) = -1 THEN
    RETURN;
  END IF;
  SELECT NVL(SUM(NVL(S.SPMZ, 0) * C.XSSL), 0) INTO v_zl
    FROM B2C_CART C LEFT JOIN SPXSM S ON S.XSMSP_ID = C.SP_ID
   WHERE C.ID = V_HYID AND C.DDLY = V_DDLY AND (C.CXDBH = V_QGDBH OR (V_QGDBH IS NULL AND C.SELBJ = 1));
  V_YPSJE := NVL(B2CCALCYF(V_PSGS, v_zl, NULL), 0);
  V_PSJE := LEAST(V_YPSJE, NVL(B2CCALCYF(V_PSGS, v_zl, V_HYID), V_YPSJE));
END;
//

DELIMITER ;
